/*
 * Shows a knowledge-point completion statistics item for a task. Initialize checks whether the
 * task is an article task and either builds an article-mode item directly or goes through
 * LoadNormalData. Either way, one LorePointItem is created under Content and shown once it has
 * been created.
 */
using System.Collections.Generic;


using RabbitSQLite;
using BralaDor;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
	public class LorePointView : ShareView,IAutomationField
	{
		[ViewField]
		RectTransform Content;

		Dictionary<string, List<LayerTree>> LayerTreeInfo = new Dictionary<string, List<LayerTree>>();
		public LorePointView(string name):base(name){
			DontCache = true;
			TitleName = string.Empty;
		}

		protected override void Initialize (GameObject go)
		{
			base.Initialize (go);
			if (data.GetData<TaskInfo>().IsAritcleTask())
			{
				ArticleTask();
			}
			else
			{
				LoadNormalData();
			}
		}

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            TaskNormalData taskData = data.GetData<TaskNormalData>();
            LorePointItem lpi = new LorePointItem("知识点完成详情统计图", data, false);
            lpi.Created(Content, lpi.Show);
        }

        void ArticleTask()
        {
            // true selects article mode, where LoadNormalData passes false.
            LorePointItem lpi = new LorePointItem("知识点完成详情统计图", data, true);
            lpi.Created(Content, lpi.Show);
        }
	}
}
