/*
 * Holds one recording: outline data, side codes, sensor-exists masks and sizes per side, and the
 * frame buffer filled up to MWFFArrLastIdx. After recording, the public FindLostFrames scans each
 * side that has any value. For those sides it builds bitmaps of frames that have neither a value
 * nor a no-value mark, sends them to the device in blocks through PlayBack, and waits for the
 * counts to grow. It then recurses on what is still missing, up to 11 levels, and fills the
 * remaining gaps by cloning the previous frame. DuSchni averages only sensors marked in
 * SensorExist, so the masks must be filled first.
 */
using System;
using System.Windows.Input;
using GARBELIOControls;
using Common;

namespace Upat5
{
    public class CMessung
    {
        public const int IdxNoVal = -1;
        public const int IdxStop = -2;
        public const int IdxBiggestNeg = -2;

        public CUmriss[] EEPROMData = new CUmriss[P.IIC];

        public CIIcLRZ IIcLRZ = new CIIcLRZ();

        public CMWFFArr MWFFArr = new CMWFFArr();    // index: Messzyklen
        public Boolean[][] SensorExist = new Boolean[P.IIC][];
        /// <summary>
        /// Highest index written by recording; it stays IdxNoVal (-1) until the first frame
        /// arrives, which is what DruMessExist tests.
        /// </summary>
        public Int32 MWFFArrLastIdx = IdxNoVal;

        public Int32[] SohlenGroessen = new Int32[P.IIC];

        public CMessung()
        {
            for (Int32 i = 0; i < P.IIC; i++)
            {
                SensorExist[i] = new Boolean[P.SensorAnz];
            }
        }

        // wenn aLivingUpat[i] false, dann auch IIcLRZ[i]==0
        public void ClearNotLivingUpats(Boolean[] aLivingUpat)
        {
            // Loops over the caller's array length, so that array must not be longer than IIcLRZ
            // (four entries).
            for (Int32 i = 0; i < aLivingUpat.Length; i++)
            {
                if (!aLivingUpat[i] && IIcLRZ[i] != 0)
                {
                    IIcLRZ[i] = 0;
                }
            }
        }

        public Boolean DruMessExist { get { return MWFFArrLastIdx != IdxNoVal; } }

        private DateTime CalcTimeStamp(Int32 aIndex, Int64 aMessZykluszeit_Ticks)
        {
            // Index 0 is the anchor the other timestamps are offset from; e.g. with a cycle of
            // 100000 ticks (10 ms), index 3 gives the anchor time + 30 ms.
            if (aIndex <= 0)
            {
                throw new ArgumentException("Index muss größer als 0 sein. Index must be greater than 0.");
            }
            return MWFFArr[0].TimeStamp.Add(new TimeSpan(aMessZykluszeit_Ticks * aIndex));
        }

        public void ReDimMWFF(Int32 aNewMaxIdx, Boolean aPreserve)
        {
            MWFFArr.ReDim(aNewMaxIdx, aPreserve);
        }

        public Boolean IdxHasMesswert(Int32 aIdx)
        {
            // True for IdxStop or for any index inside the positive array, whether or not that
            // frame holds data.
            return (aIdx == IdxStop || (aIdx >= 0 && aIdx < MWFFArr.MWFFArrPos.Length));
        }

        private Int32 GetAnzHasMW(Int32 aIIC, Int32 aVonIdx, Int32 aBisIdx)
        {
            Int32 retVal = 0;
            // Counts frames in the inclusive range aVonIdx..aBisIdx whose HasMW flag is set for
            // the side; both bounds must lie inside the positive array.
            for (Int32 i = aVonIdx; i <= aBisIdx; i++)
            {
                if (MWFFArr.MWFFArrPos[i].HasMW[aIIC])
                {
                    retVal++;
                }
            }
            return retVal;
        }

        private Int32 GetAnzUpatNoMW(Int32 aIIC, Int32 aVonIdx, Int32 aBisIdx)
        {
            Int32 retVal = 0;
            // Same inclusive range and bounds as GetAnzHasMW, but counts the no-value marks
            // instead.
            for (Int32 i = aVonIdx; i <= aBisIdx; i++)
            {
                if (MWFFArr.MWFFArrPos[i].UpatNoMW[aIIC])
                {
                    retVal++;
                }
            }
            return retVal;
        }

        // durchschnittliche Sohlenreaktion
        private void DuSchni(int aIic, int aIdx)
        {
            Int32 sum = 0;
            Int32 anz = 0;
            var mwf = MWFFArr[aIdx].MWF[aIic];
            // Only sensors marked in SensorExist for this side are summed, e.g. existing values
            // 10, 20 and 30 give 60 / 3 = 20; with no existing sensor the average is 0 rather than
            // a division by zero.
            for(var i=0; i<P.SensorAnz; ++i)
            {
                if (SensorExist[aIic][i])
                { 
                    sum += mwf.MW[i];
                    anz++;
                }
            }
            MWFFArr[aIdx].DuSchni[aIic] = anz > 0 ? (Single)sum / anz : 0f;
        }
        public void DuSchni(Int32 aIdx)
        {
            // Covers sides 0 and 1, matching P.IIC = 2.
            DuSchni(0, aIdx);
            DuSchni(1, aIdx);
        }

        public void DuSchni()
        {
            // Recomputes every slot of the positive array, not only the slots up to
            // MWFFArrLastIdx.
            for (Int32 i = 0; i < MWFFArr.MWFFArrPos.Length; i++)
            {
                DuSchni(i);
            }
        }

        private Boolean PlayBack(Upat5WLAN aUpat5, Int32 aIIC, Int32 aVonIdx, Int32 aBisIdx, Byte[] aBitmap, Int32 aDeep)
        {
            // The counts taken before sending are the baseline, and progress is measured as growth
            // of either count.
            Int32 iHasMW = GetAnzHasMW(aIIC, aVonIdx, aBisIdx);
            Int32 iNoMW = GetAnzUpatNoMW(aIIC, aVonIdx, aBisIdx);
            if (aUpat5.SendMeasurementData(MWFFArr.MWFFArrPos, (SensorSet)aIIC, CalcTimeStamp(aVonIdx, aUpat5.MessZyklusZeit_Ticks), new TimeSpan(aUpat5.MessZyklusZeit_Ticks), aBitmap))
            {
                // The first wait grows with depth: 150 + 50 * aDeep ms, so depth 1 waits 200 ms
                // and depth 3 waits 300 ms.
                Int64 waitMs = Convert.ToInt64(UP.TicksPerMs * (150 + (aDeep * 50))); // ms
                Int64 waitNextAt = UP.TicksNow + waitMs; // ticks
                Int32 iHasMW2;
                Int32 iNoMW2;
                do
                {
                    iHasMW2 = GetAnzHasMW(aIIC, aVonIdx, aBisIdx);
                    iNoMW2 = GetAnzUpatNoMW(aIIC, aVonIdx, aBisIdx);
                    if (iHasMW2 > iHasMW || iNoMW2 > iNoMW)
                    {
                        iHasMW = iHasMW2;
                        iNoMW = iNoMW2;
                        // Each increase restarts a shorter window of 20 + 10 * aDeep ms (30 ms at
                        // depth 1), so the loop runs as long as frames keep arriving.
                        waitMs = Convert.ToInt64(UP.TicksPerMs * (20 + (aDeep * 10))); // ms
                        waitNextAt = UP.TicksNow + waitMs; // ticks
                    }
                    // Finished once every frame in the range has a value or a no-value mark; e.g.
                    // the range 5..12 needs 8.
                    if (iHasMW2 + iNoMW2 >= aBisIdx - aVonIdx + 1)
                    {

                        return true;
                    }
                    if (UP.CancelProcessing(Key.Escape, String.Format(ResU5.Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_, GARBELIOControlsExtensionMethods.ToTranslatedString((SensorSet)aIIC))))
                    {
                        return false;
                    }
                    // An error acknowledgment for this side is cleared and treated as finished, so
                    // the caller moves on.
                    if (aUpat5.MeasurementData_1B_FehlerQuittung[aIIC])
                    {
                        aUpat5.MeasurementData_1B_FehlerQuittung[aIIC] = false;
                        return true;
                    }
                } while (UP.TicksNow < waitNextAt);
                // A timeout also returns true; frames still missing are picked up by the deeper
                // pass in FindLostFrames.
                return true;
            }
            else
            {
                // When sending fails, the result is true unless the cancel check returns true.
                return !UP.CancelProcessing(Key.Escape, String.Format(ResU5.Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_, GARBELIOControlsExtensionMethods.ToTranslatedString((SensorSet)aIIC)));
            }
        }

        /// <summary>
        /// Writes one flag LSB-first and advances the cursor, moving to the next byte after bit 7,
        /// e.g. byte 0 bit 7 moves on to byte 1 bit 0. Bits are only ORed in, so the array must
        /// start zeroed.
        /// </summary>
        private void SetBit(Byte[] aByteArr, ref Int32 aByteIdx, ref Int32 aBitIdx, Boolean aSet)
        {
            if (aSet)
            {
                aByteArr[aByteIdx] |= (Byte)(1 << aBitIdx);
            }
            aBitIdx++;
            if (aBitIdx == 8)
            {
                aBitIdx = 0;
                aByteIdx++;
            }
        }

        private Boolean FindLostFrames_FehlenMesswerteDieNachgefordertWerdenKönnen(Int32 aIdx, Int32 aIIC)
        {
            // A frame can be requested again only when it has neither a value nor a no-value mark
            // for this side.
            return (!MWFFArr.MWFFArrPos[aIdx].HasMW[aIIC] && !MWFFArr.MWFFArrPos[aIdx].UpatNoMW[aIIC]);
        }

        private Boolean FindLostFrames(ref wndSplash aWndSplash, Int32 aDeep, Upat5WLAN aUpat5, Int32 aIIC, Int32 aVonIdx, Int32 aBisIdx)
        {
            Int32 retryStartIdx = -1;
            Int32 iByte = -1; Int32 iBit = -1; Byte[] bigArray = null;
            for (Int32 i = aVonIdx; i <= aBisIdx; i++)
            {
                Boolean fehlt = FindLostFrames_FehlenMesswerteDieNachgefordertWerdenKönnen(i, aIIC);
                // A block starts at the first missing frame with a fresh bitmap; bit k stands for
                // frame retryStartIdx + k and is set when that frame is missing.
                if (fehlt && retryStartIdx == -1) { retryStartIdx = i; bigArray = new Byte[Upat5WLAN.MeasurementData_1B_BitmapBytes]; iByte = 0; iBit = 0; }
                if (retryStartIdx != -1)
                {
                    SetBit(bigArray, ref iByte, ref iBit, fehlt);
                    // When the bitmap is full, the block retryStartIdx..i is sent and the next
                    // missing frame opens a new block, so a block spans 8 frames per bitmap byte.
                    if (iByte == Upat5WLAN.MeasurementData_1B_BitmapBytes)
                    {

                        // The splash window is created once and passed by ref through all blocks
                        // and recursion levels; the public caller closes it.
                        if (aWndSplash == null)
                        {
                            aWndSplash = wndSplash.WndSplashPleaseWait(Common.UP.WindowMain, String.Format(ResU5.Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_, GARBELIOControlsExtensionMethods.ToTranslatedString((SensorSet)aIIC)));
                        }
                        else
                        {
                            aWndSplash.AnimateNotUntil(200);
                        }
                        if (!PlayBack(aUpat5,
                                      aIIC,
                                      retryStartIdx,
                                      i,
                                        bigArray,
                                        aDeep))
                        {
                            return false;
                        }
                        retryStartIdx = -1;
                    }
                }
            }
            // Sends the last, partly filled block, which runs up to aBisIdx.
            if (retryStartIdx != -1)
            {
                if (aWndSplash == null)
                {
                    aWndSplash = wndSplash.WndSplashPleaseWait(Common.UP.WindowMain, String.Format(ResU5.Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_, GARBELIOControlsExtensionMethods.ToTranslatedString((SensorSet)aIIC)));
                }
                else
                {
                    aWndSplash.AnimateNotUntil(200);
                }
                if (!PlayBack(aUpat5,
                              aIIC,
                              retryStartIdx,
                              aBisIdx, bigArray,
                              aDeep))
                {
                    return false;
                }
            }
            // The first frame still missing starts one deeper pass over the rest of the range; the
            // break allows only one such pass per level, and no pass starts beyond depth 11.
            if (aDeep <= 10)
            {
                for (Int32 i = aVonIdx; i <= aBisIdx; i++)
                {
                    if (FindLostFrames_FehlenMesswerteDieNachgefordertWerdenKönnen(i, aIIC))
                    {
                        if (!FindLostFrames(ref aWndSplash, aDeep + 1, aUpat5, aIIC, i, aBisIdx))
                        {
                            return false;
                        }
                        else
                        {
                            break; // es reicht 1 x Nachforderung
                        }
                    }
                }
            }
            return true;
        }
        public void FindLostFrames(Upat5WLAN aUpat5)
        {
            using (new ApplicationCursor(Cursors.Wait))
            {
                try
                {
                    // A side qualifies only if some frame 0..MWFFArrLastIdx has a value for it, so
                    // sides never recorded are skipped.
                    Boolean[] hat_iic = new Boolean[P.IIC]; // iic geht von 0..P.IIC-1
                    for (Int32 j = 0; j < P.IIC; j++)
                    {
                        for (Int32 i = 0; i <= MWFFArrLastIdx; i++)
                        {
                            if (MWFFArr.MWFFArrPos[i].HasMW[j]) { hat_iic[j] = true; break; }
                        }
                    }
                    for (Int32 j = 0; j < P.IIC; j++)
                    {
                        if (hat_iic[j])
                        {
                            wndSplash w = null;
                            try
                            {
                                // Starts at index 1 because CalcTimeStamp rejects index 0.
                                FindLostFrames(ref w, 1, aUpat5, j, 1, MWFFArrLastIdx);
                            }
                            finally
                            {
                                // The finally closes the splash window even when an exception ends
                                // the search.
                                w?.Close();
                            }
                            // Frames still without a value copy the previous frame's MWF entry in
                            // forward order, so a run of gaps all take the last real frame; frame
                            // 0 is never filled this way.
                            for (Int32 i = 1; i <= MWFFArrLastIdx; i++)
                            {
                                if (!MWFFArr.MWFFArrPos[i].HasMW[j])
                                {
                                    MWFFArr.MWFFArrPos[i].MWF[j] = MWFFArr.MWFFArrPos[i - 1].MWF[j].Clone();
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    UP.ExceptionHandler(exc);
                }
            }
        }
    }
}
