/*
 * Holds a menu entry's text, integer state and selection flag; the two-argument constructor starts
 * it unselected, while the empty one leaves text null.
 */
namespace CootieBug;


public class MenuItem {
    public string Text { get => text; set => text = value; }
    private string text;

    public int State { get => state; set => state = value; }
    private int state;

    public bool IsSelected { get => isSelected; set => isSelected = value; }
    private bool isSelected;

    public MenuItem()
    {
    }
  
    public MenuItem(string text, int state)
    {
        this.Text = text;
        this.State = state;
        this.IsSelected = false;
    }
};
