namespace ObvaZa
{
    /// <summary>
    /// What a ShareData shares. ShareModal sends Project and Lore to QQ or WeChat; Class and
    /// Other are other names of them.
    /// </summary>
    public enum ShareType
    {
        Project,
        Lore,
        Class = Project,
        Other = Lore,
    }
}
