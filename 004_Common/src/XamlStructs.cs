/*
 * Small value types: a standard paper size entry in millimetres keyed by a System.Printing page
 * media name, plus float point and rectangle structs with basic arithmetic. As structs they are
 * copied on assignment, so Union changes only the variable it is called on.
 */
using System.Linq;
using System.Printing;

namespace Common
{
    public struct StdMediaSizeEntry
    {
        #region public
        public PageMediaSizeName Name;
        public double WideInMM;
        public double HeihgtInMM;
        public StdMediaSizeEntry(PageMediaSizeName aName, double aWidthInMM, double aHeightInMM)
        {
            Name = aName;
            WideInMM = aWidthInMM;
            HeihgtInMM = aHeightInMM;
        }
        #endregion
    }

    public struct DXPoint
    {
        public float X;
        public float Y;

        public DXPoint(float aX, float aY)
        {
            X = aX;
            Y = aY;
        }

        /// <summary>
        /// Exact float comparison with no tolerance, so coordinates that differ only by rounding
        /// count as unequal.
        /// </summary>
        public bool Equal(DXPoint aDXPoint)
        {
            return ((X == aDXPoint.X) && (Y == aDXPoint.Y));
        }

        public DXPoint Add(float aOfsX, float aOfsY)
        {
            return new DXPoint(X + aOfsX, Y + aOfsY);
        }
    }

    public struct DXRect
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public float Width
        {
            get
            {
                return Right - Left;
            }
        }

        /// <summary>
        /// Top minus Bottom, so the rectangle expects Top to be the larger value; DXRect(0, 10, 5,
        /// 2) has Height 8 and Width 5.
        /// </summary>
        public float Height
        {
            get
            {
                return Top - Bottom;
            }
        }

        public DXRect(float aLeft, float aTop, float aRight, float aBottom)
        {
            Left = aLeft;
            Top = aTop;
            Right = aRight;
            Bottom = aBottom;
        }

        /// <summary>
        /// Narrows each double to float, so precision beyond single precision is lost.
        /// </summary>
        public DXRect(double aLeft, double aTop, double aRight, double aBottom)
        {
            Left = System.Convert.ToSingle(aLeft);
            Top = System.Convert.ToSingle(aTop);
            Right = System.Convert.ToSingle(aRight);
            Bottom = System.Convert.ToSingle(aBottom);
        }

        /// <summary>
        /// Grows this rectangle to the bounding box of both: smaller Left and Bottom, larger Top
        /// and Right, matching Top lying above Bottom.
        /// </summary>
        public void Union(DXRect aRect)
        {
            Left = System.Math.Min(Left, aRect.Left);
            Top = System.Math.Max(Top, aRect.Top);
            Right = System.Math.Max(Right, aRect.Right);
            Bottom = System.Math.Min(Bottom, aRect.Bottom);
        }
    }
}
