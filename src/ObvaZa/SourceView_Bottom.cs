/*
 * Runs the source view's bottom bar: a comment field, a collection toggle, a feedback button and a
 * share button. Initialize reads the SourceInfo from the DataModel first, since the collection
 * path and share link are built from its tid. Collecting stores that SourceInfo per logged-in user
 * and source, and uncollecting deletes it.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
	public class SourceView_Bottom : ViewBase, IAutomationField
	{
		[ViewField]
		private RectTransform Content;// 容器
		[ViewField]
		private RectTransform writeIco;
		[ViewField]
		private InputField WriteTalk;
		[ViewField]
		private Toggle Collection;
		[ViewField]
		private Button Feedback;
		[ViewField]
		private Button Share;
		[ViewMainField(false)]
		protected readonly	GameObject Item;

		private SourceView parentView;
		private DataModel data;

		private SourceInfo sourceInfo;

		public SourceView_Bottom(View parentView, GameObject Item, DataModel data)
		{
			this.data = data;
			this.parentView = parentView as SourceView;
			this.Item = Item;

            Initialize(Item);
		}

		public override void Create(Transform parent)
		{
		}

		protected override void Initialize(GameObject go)
		{
            RabbitUtility.AutomationField(this);

			sourceInfo = data.GetData<SourceInfo>();


			WriteTalk.onValueChanged.AddListener((value) =>{
				// The write icon shows only while the field is empty.
				writeIco.gameObject.SetActive(string.IsNullOrEmpty(value));
			});

			WriteTalk.onEndEdit.AddListener((value)=>{
				alert.i(value, "#00FF00");
			});

			// The toggle's starting state is set before its listener is added, so restoring it
			// does not write the record again. Example: user ID 12 and tid 34 give
			// /PersonalData/12/Notebook/lore_34.
			if(UserMger.Ins.isLogin){
				SourceInfo collection = RabbitUtility.LoadObject<SourceInfo>(string.Format("/PersonalData/{0}/Notebook/lore_{1}", UserMger.Ins.User.ID, sourceInfo.tid), false);
				
				if(collection != null){
					Collection.isOn = true;
				}
			}

			Collection.onValueChanged.AddListener((state)=>{
			
				// Logged-out users can flip the toggle, but nothing is saved or cleared.
				if(UserMger.Ins.isLogin){
					if(state)
						RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/Notebook/lore_{1}", UserMger.Ins.User.ID, sourceInfo.tid), sourceInfo, false);
					else
						RabbitUtility.ClearPersistentData(string.Format("/PersonalData/{0}/Notebook/lore_{1}", UserMger.Ins.User.ID, sourceInfo.tid));
				}

			});

			Feedback.onClick.AddListener(()=>{
				Controller.Call<Page>().ToFeedbackView(parentView, null);
			});

			Share.onClick.AddListener(() =>{

                ShareData share_data = new ShareData();
				// 访问页面
                share_data.url = string.Format(Config.config.ServerUrl + "platform/schoollore/{0}/{1}", UserMger.Ins.User.Sid, sourceInfo.tid); 
				// 分享类型
                share_data.shareType = ShareType.Class;
				// 标题
                share_data.title = "分享知识点";
				// 内容
				share_data.content = string.Format("【行走课堂】{0}院校{1}老师邀请您观看建筑虚拟仿真资源，跟随同学一起进入建筑数字化学习；", UserMger.Ins.User.SchoolName, UserMger.Ins.User.RealName);
				// 创建分享模态框
                ShareModal modal = new ShareModal(DataModel.CreateDatas(share_data));
				modal.Created(ViewWrapper.RabbitUI, modal.Show);
			});
		}

		/// <summary>
		/// 改变类型状态
		/// </summary>
		/// <param name="sourceType">视图类型</param>
		public void ChangeType(int sourceType)
		{
			// sourceType is not read; every call hides the comment field.
			TalkState(false);
		}

		public void TalkState(bool state)
		{
			WriteTalk.gameObject.SetActive(state);
		}

        public override void Show()
        {
        }

        public override void Hide()
        {
            // Hide deactivates Item, while Show leaves it unchanged.
            Item.SetActive(false);
        }

		public override void Destroy()
		{
		}
	}
}
