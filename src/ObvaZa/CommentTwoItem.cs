/*
 * Shows one reply to a comment as a single rich-text line: the replier's name in blue, followed by
 * the reply text. The data comes from a DynamicCommentInfo (type 0) or an ArticleCommentInfo (type
 * 1). CommentItem creates these items under its Items container.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class CommentTwoItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text CommentText;

        private DynamicCommentInfo DynamicInfo;//动态评论实体
        private ArticleCommentInfo ArticleInfo;//文章评论实体

        private byte type;

        public CommentTwoItem(DataModel data, byte type)
        {
            this.data = data;
            this.type = type;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        public override  void Show()
        {
            base.Show();
            switch (type)
            {
                case 0:
                    DynamicInfo = data.GetData<DynamicCommentInfo>();
                    if (DynamicInfo != null)
                    {
                        // Each reply that has data moves to the first sibling. A batch added in
                        // order therefore ends up reversed, and a newly posted reply appears on
                        // top. The object is activated even when no data was found.
                        ahp.transform.SetAsFirstSibling();
                        ShowDynamicMsg(DynamicInfo);
                    }
                    ahp.SetActive(true);
                    break;
                case 1:
                    ArticleInfo = data.GetData<ArticleCommentInfo>();
                    if (ArticleInfo != null)
                    {
                        ahp.transform.SetAsFirstSibling();
                        ShowArticleMsg(ArticleInfo);
                    }
                    ahp.SetActive(true);
                    break;
            }
        }

        public override void Create(Transform parent)
        {
            base.Create(parent);
        }
        /// <summary>
        /// 动态二级评论
        /// </summary>
        /// <param name="info"></param>
        private void ShowDynamicMsg(DynamicCommentInfo info)
        {
            // Unity rich text: a color tag wraps the name so only the name is tinted.
            CommentText.text = string.Format("<color=#4274E7FF>{0}</color>的回复:{1}", info.RealName, info.Comment);
        }

        /// <summary>
        /// 文章二级评论
        /// </summary>
        /// <param name="info"></param>
        private void ShowArticleMsg(ArticleCommentInfo info)
        {
            CommentText.text = string.Format("<color=#4274E7FF>{0}</color>的回复:{1}", info.RealName, info.Content);
        }

    }
}
