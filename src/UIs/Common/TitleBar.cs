/*
 * A title bar that shows a label and an icon, editable in the Godot editor because the class runs
 * as a [Tool] script. Each exported property saves its value in a backing field. It also pushes
 * the value straight to its child node, but only once _Ready has looked up the child nodes. Until
 * then the values just wait. _Ready then calls UpdateContent, which applies every stored value in
 * one pass.
 */
using Godot;

[Tool]
public sealed class TitleBar : MarginContainer
{
    private Texture _icon;
    private string _title = "<Title Bar>";
    private Color _iconModulate = Colors.White;
    private Vector2 _iconScale = Vector2.One;

    /// <summary>
    /// These stay null until _Ready runs, so the property setters check them before use.
    /// </summary>
    private Label lblTitle;
    private TextureRect iconRect;

    [Export]
    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            if (lblTitle != null)
            {
                lblTitle.Text = _title;
            }
        }
    }

    [Export]
    public Texture Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            if (iconRect != null)
            {
                iconRect.Texture = _icon;
            }
        }
    }

    [Export]
    public Vector2 IconScale
    {
        get => _iconScale;
        set
        {
            _iconScale = value;
            if (iconRect != null)
            {
                // The pivot is set only in UpdateContent, from the size at ready time. Scaling
                // here reuses that centre.
                iconRect.RectScale = _iconScale;
                iconRect.Update();
            }
        }
    }

    [Export]
    public Color IconModulate
    {
        get => _iconModulate;
        set
        {
            _iconModulate = value;
            if (iconRect != null)
            {
                iconRect.Modulate = _iconModulate;
            }
        }
    }

    public override void _Ready()
    {
        lblTitle = GetNode<Label>("Margin/Content/Label");
        iconRect = GetNode<TextureRect>("Margin/Content/IconRect/Icon");
        UpdateContent();
    }

    private void UpdateContent()
    {
        lblTitle.Text = _title;
        iconRect.Texture = _icon;
        iconRect.Modulate = _iconModulate;
        // Putting the pivot at half the rect size makes scaling grow or shrink the icon around its
        // centre, not its top-left corner. For a 64×64 icon the pivot is (32, 32).
        iconRect.RectPivotOffset = iconRect.RectSize / 2;
        iconRect.RectScale = _iconScale;
    }
}
