/*
 * Acts as the main shell screen: a bottom bar object owns the current content panel, and most
 * public methods forward to it. Initialize loads two icon atlas bundles from streaming assets and
 * registers them in ViewWrapper.atlasABPool under their file names. On creation it loads school
 * data when automatic login does not succeed, then destroys the ViewWrapper.AD object. Whenever
 * the view is enabled, the current panel reapplies its title.
 */
using System;
using System.Collections.Generic;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace ObvaZa
{
	public class MainView : ShareView, IAutomationField
	{
		/// <summary>
		/// 底部面板
		/// </summary>
		[ViewTreeField] RectTransform Bottom;

		/// <summary>
		/// 自定义面板
		/// </summary>
		[ViewTreeField] RectTransform ViewPanel;

		MainView_Bottom bottomView;

		/// <summary>
		/// 普通的数据
		/// </summary>
		NormalData normal;

		public AssetBundle icos;
		public AssetBundle ab;

		public Dictionary<string, AssetBundle> dicAB = new Dictionary<string, AssetBundle>();

		public MainView(string name) : base(name)
		{
			TitleName = String.Empty;
			DontBack = true;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			// bottomView must exist before OnEnable runs, since OnEnable reads its current panel.
			bottomView = new MainView_Bottom(this, Bottom.gameObject);

			icos = BralaDor.RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/TaskIco.atlas");

			ViewWrapper.atlasABPool.Add("TaskIco.atlas", icos);

			ab = BralaDor.RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/ClassTaskView.atlas");

			ViewWrapper.atlasABPool.Add("ClassTaskView.atlas", ab);

			this.onCreate += (view) =>
			{
				if (!UserMger.Ins.AutoLoad())
				{
					SourceSqlDataMger.Instance.LoadSchoolData(null);
				}
				
				GameObject.DestroyImmediate(ViewWrapper.AD.gameObject);
			};
		}

		public void Init()
		{
			OnEnable();
		}


		public void FlushData()
		{
			bottomView.FlushPanel();
			OnEnable();
		}


		public ViewPanel GetCurrentPanel()
		{
			return bottomView.currentPanel;
		}

		public void FlushNotify()
		{
			bottomView.FlushNotify();
		}

		/// <summary>
		/// 当界面激活的时候
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			if (bottomView.currentPanel != null)
			{
				bottomView.currentPanel.SetTitle();
			}
		}

		protected override void OnShowed()
		{
			base.OnShowed();
		}

		/// <summary>
		/// 创建面板
		/// </summary>
		public void CreatePanel(ViewItem item, UnityAction action)
		{
			item.Created(ViewPanel, action);
		}

		/// <summary>
		/// 切换面板
		/// </summary>
		public void ChangePanel(string name, string titlename)
		{
			// Sets the title text and asks the title bar to refresh from this view.
			TitleName = titlename;
			ViewWrapper.Title.SetCurrentTitle(this);
		}

		public void FlushPanel()
		{
		  bottomView.FlushLorePanel();
        }

		public override void Show()
		{
			base.Show();
		}

	}
}
