/*
 * Base panel whose three virtual hooks do nothing here until a subclass overrides them.
 */
namespace ObvaZa
{
    using BralaDor;
    using UnityEngine;

    public class MainPanel : ViewPanel
    {
        public virtual void SetSelfMSG()
        {
           
        }

        public virtual void FlushData()
        {
        }

        public virtual void FlushPanel()
        {
        }
    }
}
