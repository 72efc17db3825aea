namespace ObvaZa
{
    /// <summary>
    /// What a ShareData shares. ShareModal sends only Project and Lore to QQ or WeChat.
    /// </summary>
    public enum ShareType
    {
        Project,
        Lore,
        Class,
        Other,
    }
}
