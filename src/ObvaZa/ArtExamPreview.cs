/*
 * Builds a preview of an exam from the ArtExamInfo in the view data. For each question type it
 * clones the AssessContent template under Content as a section header, showing how many questions
 * the type has and its score per question. It then requests the assessments by their IDs. Each
 * request's callback adds one editor-mode TopicContentItem under that type's header for every
 * assessment returned. Question types are walked from the last to the first.
 */
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ArtExamPreview : ScrollView, IAutomationField
    {
        [ViewField]
        RectTransform Content;
        [ViewField]
        RectTransform AssessContent;
        public ArtExamPreview(string name) : base(name)
        {
            DontCache = true;
            TitleName = string.Empty;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }
        protected override void OnShowed()
        {
            base.OnShowed();
            Debug.LogError(data);
            var entity = data.GetData<ArtExamInfo>();
            //句式仿写（5题，20分/题）
            for (int i = entity.types.Count - 1; i >= 0; i--)
            {
                Debug.LogError(i);
                // The loop index is one variable shared by every iteration, so the score is copied
                // into a local. The callback below then sees this type's score, not the value from
                // a later iteration.
                var assessScore = entity.types[i].assessScore;
                GameObject title = RabbitUtility.AddChild(Content, AssessContent.gameObject);
                // For a type with 5 random assessments worth 20 each, the header reads
                // "（5题，20分/题）".
                title.FindFree<Text>("Label").text = $"{string.Empty}（{entity.types[i].randomArray.Length}题，{assessScore}分/题）";
                title.gameObject.SetActive(true);
                Controller.Call<Routes>().GetAssessInfosByIDs(GetIntArray(entity.types[i].randomArray), (backDatas) =>
                {
                    Debug.LogError(backDatas);
                    foreach (var item in backDatas)
                    {
                        // Every returned assessment's Score is replaced with its type's
                        // per-question score before it is displayed.
                        item.Score = assessScore;
                        TopicContentItem topicContentItem = new TopicContentItem(item, TopicItemType.Editor);
                        topicContentItem.Created(title.transform, topicContentItem.Show);
                    }
                });
            }

        }

        /// <summary>
        /// Keeps only the AssessID of each entry, in input order, for the ID-based request. An
        /// empty array yields an empty array.
        /// </summary>
        private int[] GetIntArray(ArtExamAssess[] randomArray)
        {
            List<int> temp = new List<int>();
            foreach (var item in randomArray)
            {
                temp.Add(item.AssessID);
            }
            return temp.ToArray();
        }
    }
}
