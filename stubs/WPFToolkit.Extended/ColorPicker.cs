// Stand-in for the ColorPicker of WPFToolkit.Extended (Microsoft.Windows.Controls), which is not served here.
// Only what wndAbout uses: SelectedColor, IsOpen and SelectedColorChanged. Opening it lets the user pick a
// colour in the Windows Forms colour dialog; a picked colour becomes SelectedColor, then the picker closes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
  public class ColorPicker : Control
  {
    private Color selectedColor;
    private bool isOpen;

    public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

    public Color SelectedColor
    {
      get { return selectedColor; }
      set
      {
        if (value == selectedColor)
          return;
        Color old = selectedColor;
        selectedColor = value;
        SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(old, value));
      }
    }

    public bool IsOpen
    {
      get { return isOpen; }
      set
      {
        if (value == isOpen)
          return;
        isOpen = value;
        if (!isOpen)
          return;
        using (var dialog = new System.Windows.Forms.ColorDialog())
        {
          dialog.FullOpen = true;
          dialog.Color = System.Drawing.Color.FromArgb(selectedColor.A, selectedColor.R, selectedColor.G, selectedColor.B);
          if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            SelectedColor = Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
        }
        isOpen = false;
      }
    }
  }
}
