namespace ObvaZa
{
    /// <summary>
    /// Why a source view was opened.
    /// </summary>
    public enum SelectSourceType
    {
        Default,
        Single,
        NormalLore,
        TaskLore,
        LookLore,
        Article,
        NormalTC,
        // A single source opened with its own record (MoviePanel takes the MovieInfo in the data).
        Movie = Single,
    }

    /// <summary>
    /// Kind of source asked of the server, sent by number (1 image, 2 video, 3 document).
    /// </summary>
    public enum RequireSourceType
    {
        label = 1,
        movie = 2,
        other = 3,
    }

    /// <summary>
    /// TaskInfo.DataSourceID: 1 the school's lore library, 2 web articles.
    /// </summary>
    public enum EnumDataSourceType
    {
        SchoolLore = 1,
        WebLore = 2,
    }

    /// <summary>
    /// TaskInfo.TaskType numbers: 4 is answered by scanning, 6 is a match, 5, 7 and 8 are
    /// answered on a computer.
    /// </summary>
    public enum EnumTaskType
    {
        PaiXing_SJ = 4,
        PaiXing_KH = 5,
        GuanGai_KH = 6,
        Q_A = 7,
        Survey = 8,
    }

    /// <summary>
    /// PercentageInfo.SourceTypeID numbers of what a task scores in a lore point (LorelibView,
    /// WordsPanel, MoviePanel, AssessPanel): 1 text, 2 movie, 5 other material, 7 quiz; an article
    /// view is 6.
    /// </summary>
    public enum EnumSourceType
    {
        Word = 1,
        Movie = 2,
        Other = 5,
        ArticleView = 6,
        Assess = 7,
    }

    /// <summary>
    /// How a task row behaves. TaskPanel names the teacher's sent card Ok and the rest Send (a
    /// student's card, a teacher's card not sent yet), and tells them apart to place them. TaskItem
    /// lays Ok out as the sent card, whose tap opens TeacherTaskView, and Send as NotSend, whose
    /// tap opens the editor for a teacher and the task for a student.
    /// </summary>
    public enum TaskItemType
    {
        NotSend,
        Details,
        Unintertactable,
        Ok,
        Send = NotSend,
    }

    public enum TopicItemType
    {
        Normal,
        Editor,
    }

    public enum VerticalSliderType
    {
        Normal,
        LorePoint,
        Time,
        ModelSize,
    }

    public enum VerticalDoubelSliderType
    {
        Normal,
        Test,
        Mask,
    }

    public enum VerticalTableType
    {
        Normal,
        Test,
        TimeTalbe,
    }

    public enum VerticalTableDoubleType
    {
        Normal,
        Test,
        Mask,
        LorePoint,
    }

    public enum TableStyle
    {
        striped,
    }

    /// <summary>
    /// Result of the version check.
    /// </summary>
    public enum VersionState
    {
        None,
        CanUse,
        New,
        Updating,
        StopUse,
    }

    public enum WPSType
    {
        Word,
        Excel,
        PPT,
    }

    /// <summary>
    /// Kind of a scanned address.
    /// </summary>
    public enum URLType
    {
        Joinclass,
        PlatformLogin,
        SchoolLore,
    }

    /// <summary>
    /// Main tabs by index.
    /// </summary>
    public enum PanelType
    {
        Lore = 0,
        Class = 1,
        Task = 2,
        Mine = 3,
    }
}
