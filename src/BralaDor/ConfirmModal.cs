namespace BralaDor
{
    /// <summary>
    /// Name only: two views alias it (DlgMessage) and use nothing of it. Confirm dialogs are
    /// opened with ModalUtility.ImageModal.
    /// </summary>
    public static class ConfirmModal
    {
    }
}
