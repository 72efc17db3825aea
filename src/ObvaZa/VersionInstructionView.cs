/*
 * Shows release notes and an app-name-plus-version label, taken from the VersionInfo in the view
 * data or, when none is passed, from VersionInfo.LoadVersionCode().
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class VersionInstructionView : ShareView, IAutomationField
    {
        [ViewField]
        private Text Instruction;

        [ViewField]
        private RectTransform DIV1;

        public VersionInstructionView(string name) : base(name){
            DontCache = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            VersionInfo info = data.GetData<VersionInfo>();

            TitleName = "版本说明";

            if (info == null){
                VersionInfo info_cache = VersionInfo.LoadVersionCode();

                Instruction.text = info_cache.Info;
                // Name and version are joined with no separator, so ApkName "App" and VersionName
                // "1.2" show as "App1.2".
                DIV1.FindChild<Text>(string.Empty).text = info_cache.ApkName + info_cache.VersionName;

            }else{
                Instruction.text = info.Info;
                DIV1.FindChild<Text>(string.Empty).text = info.ApkName + info.VersionName;
            }
        }
    }
}
