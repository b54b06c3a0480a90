namespace FSArbitragingWindow
{
    /// <summary>
    /// The states of an account pair cell: shown, being added, being edited.
    /// </summary>
    public enum OperateMode
    {
        Normal,
        Add,
        Update
    }
}
