/*
 * A tree item with a three-state check: true, false, or null for mixed, shown by its foreground
 * colour. A right click on a checkable item flips it, pushes the new state down to every
 * descendant, then recomputes each ancestor from its children. HandleIsCheckedFromEndpoints
 * instead rebuilds a whole subtree from its leaves. Children must be TreeViewCheckedItem, because
 * the loops cast every entry of Items to that type.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common
{
  public class TreeViewCheckedItem : TreeViewItem
  {
    private bool? IsChecked_; // Nullable!
    private bool CanChecked;
    private object _mData;
    public object Data
    {
      get { return _mData; }
      private set { _mData = value; }
    }

    SolidColorBrush BrushMixed = Brushes.Red;
    SolidColorBrush BrushSelected = Brushes.LimeGreen;
    SolidColorBrush BrushDeSelected = Brushes.Black;
    public bool? IsChecked
    {
      get { return IsChecked_; }
      set
      {
        IsChecked_ = value;
        // null shows red, true green, false black; every state change recolours the item.
        Foreground=value==null ? BrushMixed : value==true ? BrushSelected : BrushDeSelected;
      }
    }

    public TreeViewCheckedItem Add(TreeViewCheckedItem aTreeViewCheckedItem)
    {
      Items.Add(aTreeViewCheckedItem);
      return aTreeViewCheckedItem;
    }

    /// <summary>
    /// Recomputes the parent from its children, then recurses one level up. A mixed child or a
    /// true/false conflict makes the parent null at once; otherwise the parent becomes true if any
    /// child is true. Example: true, true gives true; true, false gives null; false, false gives
    /// false. The walk stops at the first parent that is no TreeViewCheckedItem, such as the
    /// TreeView.
    /// </summary>
    public void HandleParentIsChecked()
    {
      if (Parent is TreeViewCheckedItem ParentItem)
      {
        bool SelectedExists = false;
        bool DeSelectedExists = false;
        bool Mixed = false;
        foreach (TreeViewCheckedItem Item in ParentItem.Items)
        {
          if (Item.IsChecked == null)
          {
            ParentItem.IsChecked = null;
            Mixed = true;
            break;
          }
          else if (Item.IsChecked == true)
          {
            SelectedExists = true;
            if (DeSelectedExists)
            {
              ParentItem.IsChecked = null;
              Mixed = true;
              break;
            }
          }
          else
          {
            DeSelectedExists = true;
            if (SelectedExists)
            {
              ParentItem.IsChecked = null;
              Mixed = true;
              break;
            }
          }
        }
        if (!Mixed)
        {
          ParentItem.IsChecked = SelectedExists;
        }
        ParentItem.HandleParentIsChecked();
      }
    }

    /// <summary>
    /// Rebuilds states bottom-up from the leaves. A mixed result does not end the loop, so the
    /// remaining children's subtrees are recomputed in the same pass.
    /// </summary>
    public bool? HandleIsCheckedFromEndpoints()
    {
      if (Items.Count > 0)
      {
        bool SelectedExists = false;
        bool DeSelectedExists = false;
        bool Mixed = false;
        foreach (TreeViewCheckedItem Item in Items)
        {
          bool? IsCheckedChild = Item.HandleIsCheckedFromEndpoints();
          if (IsCheckedChild == null)
          {
            IsChecked = null;
            Mixed = true;
            continue;
          }
          else if (IsCheckedChild == true)
          {
            SelectedExists = true;
            if (DeSelectedExists)
            {
              IsChecked = null;
              Mixed = true;
              continue;
            }
          }
          else
          {
            DeSelectedExists = true;
            if (SelectedExists)
            {
              IsChecked = null;
              Mixed = true;
              continue;
            }
          }
        }
        if (!Mixed)
        {
          IsChecked = SelectedExists;
        }
      }
      // A leaf keeps its own state and hands it up to its parent's loop.
      return IsChecked;
    }

    public void SetIsCheckedWithChildren(bool aIsChecked)
    {
      IsChecked = aIsChecked;
      foreach (TreeViewCheckedItem Item in Items)
      {
        Item.SetIsCheckedWithChildren(aIsChecked);
      }
    }

    public void SetParentAndItemsChecked(bool aIsChecked)
    { // Set current and sub tree nodes checked.
      using (new ApplicationCursor(Cursors.Wait))
      {
        // nach unten
        SetIsCheckedWithChildren(aIsChecked);
        // nach oben
        HandleParentIsChecked();
      }
    }

    /// <summary>
    /// A null aChecked makes the item non-checkable and starts it as false, not as mixed.
    /// </summary>
    public TreeViewCheckedItem(object aHeader, bool? aChecked, object aData = null)
    {
      Header = aHeader;
      Data = aData;
      IsChecked = aChecked==true;
      CanChecked = aChecked!=null;
      Focusable = false;
      MouseDown += TreeViewCheckedItem_MouseDown;
    }

    private void TreeViewCheckedItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Only a right press raised on this item itself toggles, not one bubbling up from a
      // descendant; a mixed item becomes checked.
      if (e.RightButton == MouseButtonState.Pressed && e.Source == sender && CanChecked)
      { // auch wenn der TreeView KEINE EventHandler an für die Items zuweisen lassen will...
        SetParentAndItemsChecked(IsChecked != true);
      }
    }
  }
}
