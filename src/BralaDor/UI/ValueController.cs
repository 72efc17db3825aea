namespace BralaDor
{
    /// <summary>App-wide values shared between the scenes' behaviours.</summary>
    public class ValueController
    {
        public static readonly ValueController Ins = new ValueController();

        /// <summary>The camera the current model is shown through.</summary>
        public CameraModel model;
    }
}
