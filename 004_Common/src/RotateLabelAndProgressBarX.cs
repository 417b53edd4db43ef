/*
 * Shows progress while long work runs on the UI thread. ProgressBarX prepares a ProgressBar for a
 * known count, advances it with Inc and restores its brush on Dispose. It also drives an optional
 * RotateLabel that spins a label in 20-degree steps. Both redraw themselves through Update and
 * UP.Do_wm_Paint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
  public class RotateLabel : IDisposable
  {
    private Label Label;
    private DateTime LastAnimate;
    private int Angle = 0;

    public RotateLabel(Label aAnimateLabel)
    {
      Label = aAnimateLabel;
      if (Label != null)
      {
        Label.RenderTransformOrigin = new Point(0.5, 0.5);
      }
    }

    public void Dispose()
    {
      if (Label != null)
      {
        Label.SetVisible(false);
      }
    }

    public void Animate(int aNotUntilMs = 50)
    {
      // Throttled: a step happens only once aNotUntilMs have passed. LastAnimate starts at
      // DateTime.MinValue, so the first call always rotates, and after 18 steps Angle wraps from
      // 360 to 0.
      if (Label != null && ((DateTime.Now - LastAnimate) >= TimeSpan.FromMilliseconds(aNotUntilMs)))
      {
        LastAnimate = DateTime.Now;
        Angle += 20;
        if (Angle >= 360) Angle = 0;
        Label.RenderTransform = new RotateTransform(Angle);
        Label.SetVisible();
        Label.Update();
      }
      // Runs on every call, even when throttled or without a label.
      UP.Do_wm_Paint(100);
    }
  }

  public class ProgressBarX : IDisposable
  {
    private ProgressBar ProgressBar;
    private RotateLabel RotateLabel;
    private int InternValue;
    private Brush OldBrush;

    /// <summary>
    /// With a null aProgressBar the fields stay null, so Inc, Animate and Dispose do nothing.
    /// </summary>
    public ProgressBarX(ProgressBar aProgressBar, int aCount, Brush aForeGrundBrush, Label aAnimateLabel)
    { // aAnimateLabel = null, dann ist nur ProgressBar sichtbar
      if (aProgressBar != null)
      {
        ProgressBar = aProgressBar;
        RotateLabel = new RotateLabel(aAnimateLabel);
        ProgressBar.Minimum = 0;
        ProgressBar.Value = 0;
        InternValue = 0;
        ProgressBar.Maximum = aCount;
        OldBrush = ProgressBar.Foreground;
        if (aForeGrundBrush != null)
        { 
          ProgressBar.Foreground = aForeGrundBrush;
        }
        ProgressBar.Visibility = Visibility.Visible;
        ProgressBar.Update();
      }
    }

    public void Dispose()
    {
      if (ProgressBar != null)
      {
        if (RotateLabel != null)
        {
          RotateLabel.Dispose();
        }
        ProgressBar.SetVisible(false);
        ProgressBar.Foreground = OldBrush;
      }
    }

    public void Inc()
    {
      if (ProgressBar != null)
      {
        InternValue++;
        if (InternValue > ProgressBar.Maximum)
        {
          UP.Dummy();
        }
        // Redraws only once about 0.5 % of Maximum has built up: with aCount 1000 the threshold is
        // 5, so every fifth Inc sets Value. Below 200 the threshold is under 1, so every Inc
        // redraws.
        if (InternValue - ProgressBar.Value >= (ProgressBar.Maximum / 200))
        {
          ProgressBar.Value = InternValue;
          ProgressBar.Update();
        }
        Animate();
      }
    }

    public void Animate()
    {
      if (RotateLabel != null)
      {
        RotateLabel.Animate();
      }
    }
  }
}
