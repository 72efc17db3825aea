/*
 * Update-required screen that cannot be backed out of. GoUpdate asks for confirmation in an image
 * modal; only the confirm action calls PublicController.UpdateVersion, and cancel does nothing.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;

namespace ObvaZa
{
    public class PleaseUpdateView : ScrollView, IAutomationField
    {
        [ViewField]
        Button GoUpdate;

        public PleaseUpdateView(string name) : base(name)
        {
            DontBack = true;
            TitleName = "请更新版本";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // During Initialize the title bar's custom content is cleared and the title is pointed
            // at this view.
            ViewWrapper.Title.ClearCustom(true);
            ViewWrapper.Title.SetCurrentTitle(this);
            GoUpdate.onClick.AddListener( 
              ()=>{
                  ModalUtility.ImageModal(
                      "是否更新？",
                      null,
                      () =>{ Controller.Call<PublicController>().UpdateVersion(); },
                      ()=>{});
              });
        }

    }
}
