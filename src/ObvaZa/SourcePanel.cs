/*
 * Base for source panels: it holds the score callback, the SourceInfo being shown, and a flag for
 * whether a score was sent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class SourcePanel : ViewPanel
    {
        public UnityAction<int, float> GetScore;
        protected SourceInfo sourceInfo;
        protected bool isSendScore = false;

    }
}
