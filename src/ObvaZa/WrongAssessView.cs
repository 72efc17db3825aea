/*
 * Renders the wrong-answer questions from the WrongLib in the view data as a paged quiz: a
 * numbered toggle strip in Selects and one question card per entry in Contents, linked through a
 * CenterOnChild component. Each card lists its options as lettered toggles, grouped for
 * single-choice questions. Its submit button runs LookAnswer, which compares the ticked letters
 * with the correct ones, reveals the analysis, locks the options and removes the button.
 */
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class WrongAssessView : ScrollView, IAutomationField
    {
        [ViewField]
        private RabbitScrollRect Selects;

        [ViewField]
        private RabbitScrollRect Contents;

        GameObject SelectItem;

        GameObject SubjectItem;

        GameObject OptionItem;

        private CenterOnChild _center;

        public WrongAssessView(string name) : base(name){
            TitleName = "错题本";
            DontCache = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            // The first child of each scroll content and the option toggle inside the question
            // template serve as hidden templates for clones.
            SelectItem = Selects.content.GetChild(0).gameObject;
            SubjectItem = Contents.content.GetChild(0).gameObject;
            OptionItem = SubjectItem.FindFree<Toggle>("OptionItem").gameObject;

            SelectItem.SetActive(false);
            OptionItem.SetActive(false);
            SubjectItem.SetActive(false);

            _center = Contents.GetComponent<CenterOnChild>();

            WrongLib dataInfo = data.GetData<WrongLib>();

            List<AssessInfo> listInfos = dataInfo.infos;

            int count = listInfos.Count;

            // With no questions the templates stay in place; the code after this needs at least
            // one entry to select.
            if (count == 0){
                return;
            }

            for (int i = 0; i < count; i++){
                int tid = listInfos[i].ID;

                Toggle select = UnityUtility.AddChild<Toggle>(Selects.content, SelectItem);

                select.gameObject.SetActive(true);

                select.FindChild<Text>().text = (i + 1).ToString();

                // The number turns white while selected and reverts to the theme color otherwise.
                select.onValueChanged.AddListener((bool state) => {
                    select.FindChild<Text>().color = state ? Color.white : RabbitUtility.ThemeColor;
                });

                _center.toggles.Add(select);

                GameObject assess = UnityUtility.AddChild(Contents.content, SubjectItem);

                RectTransform submit = assess.FindChild<RectTransform>("submit");

                assess.SetActive(true);

                assess.FindChild<Text>("content/title").text = listInfos[i].Subject;

                // The card is stored on the entry so LookAnswer can find its options, analysis and
                // submit parts.
                listInfos[i].AssessItem = assess;

                var itemOption = assess.transform.Find("content/options");

                int index = 0;

                // Removes the first child of the clone's options container before the generated
                // options are added.
                Object.DestroyImmediate(itemOption.GetChild(0).gameObject);

                foreach (var item in listInfos[i].Array){
                    var itemToggle = UnityUtility.AddChild(itemOption, OptionItem);
                    itemToggle.SetActive(true);
                    // Labels run A, B, C by position, while the toggle is named after the option's
                    // Number; LookAnswer turns that name back into a letter.
                    itemToggle.FindChild<Text>("Label").text = string.Format("{0}.{1}", (char)(index + 'A'), item.Options);
                    itemToggle.name = item.Number.ToString();

                    Toggle tog = itemToggle.GetComponent<Toggle>();

                    // Only single-choice questions share a ToggleGroup, so other question types
                    // allow several ticks.
                    if (listInfos[i].Type == "单选"){
                        ToggleGroup group = itemOption.GetComponent<ToggleGroup>();
                        tog.group = group;
                    }

                    index++;
                }

                // Copying the entry into a local lets each button's closure keep its own entry
                // instead of the shared loop index.
                AssessInfo info = listInfos[i];

                submit.FindChild<Button>().SetClick((btn) => {
                    LookAnswer(info);
                });
            }

            // After one frame, once layout has sized the scroll content, its size is fixed in a
            // LayoutElement, both vertical layout groups are disabled and CenterOnChild
            // recalculates.
            RabbitUtility.WaitFrame(() => {
                var layElem = Contents.gameObject.AddComponent<LayoutElement>();
                layElem.preferredWidth = Contents.GetComponent<RectTransform>().rect.width;
                layElem.preferredHeight = Contents.GetComponent<RectTransform>().rect.height;

                Contents.GetComponent<VerticalLayoutGroup>().enabled = false;
                Contents.viewport.GetComponent<VerticalLayoutGroup>().enabled = false;

                _center.Resize();
                _center.FlushChild();
            }, 1);

            Object.DestroyImmediate(SubjectItem);

            //选择第一个Toggle
            _center.toggles[0].isOn = true;
            _center.toggles[0].Select();
        }

        void LookAnswer(AssessInfo info){
            List<string> list = new List<string>();
            List<string> list1 = new List<string>();

            int index = 0;
            // Correct letters follow option position: answers at positions 0 and 2 give A,C.
            foreach (var item in info.Array){
                if (item.Answer != 0){
                    list.Add(((char)(index + 'A')).ToString());
                }

                index++;
            }

            ToggleGroup group = info.AssessItem.FindFree<ToggleGroup>("options");
            foreach (var item in group.GetComponentsInChildren<Toggle>()){
                if (item.isOn){
                    // Chosen letters come from toggle names in child order, so a toggle named 1
                    // yields B. The lists match only when the names equal the positions.
                    list1.Add(((char)(item.name.ToInt() + 'A')).ToString());
                }

                item.interactable = false;
            }

            // SequenceEqual is order-sensitive: ticking A and C against A,C is correct, while
            // ticking only A is not.
            bool state = list.SequenceEqual(list1);

            var itemAnalysis = info.AssessItem.FindFree<RectTransform>("analysis");
            var toggle = itemAnalysis.FindFree<Toggle>("StateFalse");
            itemAnalysis.gameObject.SetActive(true);
            toggle.isOn = state;

            Text answerText = itemAnalysis.FindFree<Text>("answerText");
            var format = "<color=#ff0000>我的答案：{0}</color>     <color=#3E963F>正确答案：{1}</color>";
            answerText.text = string.Format(format, string.Join(",", list1.ToArray()), string.Join(",", list.ToArray()));

            var itemSubmit = info.AssessItem.FindFree<RectTransform>("submit");

            // Removing the submit button stops the question from being graded a second time.
            Object.DestroyImmediate(itemSubmit.gameObject);
        }

        protected override void OnEnable(){
            base.OnEnable();
        }

        public override void LoadNormalData(){
            base.LoadNormalData();
        }
    }
}
