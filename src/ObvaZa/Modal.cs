/*
 * Shows a text body in a dialog and closes it through ModalUtility when the confirm button or a
 * clickable background is pressed. Show and Hide play the "Show" and "Hide" animator states and
 * raise onShowed or onHide from the callbacks.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa{
    public class Modal : ViewItem,IAutomationField{
        protected Animator anim;
        [ViewField] protected Text Body;
        [ViewField] protected Image Image;
        [ViewField] protected Image Background;
        [ViewField] protected Button sure;
        protected string body;
        public Modal(string body){
            this.body = body;
        }
        protected override void Initialize(GameObject go){
            base.Initialize(go);
            this.anim = go.GetComponent<Animator>();
            // Body is optional, but sure and Background are used without null checks, so they must
            // be bound.
            if(Body){
                Body.text = body;
            }
            sure.SetOneceClick((a)=> 
            {
                ModalUtility.CloseModal();
            });
            var backButton = Background.GetComponent<Button>();
            if (backButton){
                backButton.SetOneceClick((a) =>{ 
                    ModalUtility.CloseModal();
                });
            }
        }
        public bool IsPlaying(){
            // Reads layer 0 only; a normalizedTime of 0.4 counts as still playing.
            return anim.GetCurrentAnimatorStateInfo(0).normalizedTime<1;
        }
        public override void Show(){
            base.Show();
            IsShowed = true;
            anim.PlayAndThenStop("Show",(obj)=>{
                onShowed?.Invoke(this);
            }, true);
        }
        public override void Hide(){
            // base.Hide runs only inside the PlayAndThenStop callback, so the view stays active
            // until that callback fires.
            anim.PlayAndThenStop("Hide",(obj)=>{
                base.Hide();
                onHide?.Invoke(this);
            }, true);
        }
    }
}
