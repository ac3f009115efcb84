namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// How a press on a tooth changes the selection: Normal leaves it to the host, Single selects
    /// the tooth while the button is held, Pressed toggles it.
    /// </summary>
    public enum SelectionType
    {
        Normal,
        Single,
        Pressed
    }

    public enum JawDisplayMode
    {
        Both,
        Upper,
        Lower
    }

    public enum JawAlignmentType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// When a tooth shows its label.
    /// </summary>
    public enum ToothDisplayMode
    {
        Always,
        OnMouseOver,
        Never
    }
}
