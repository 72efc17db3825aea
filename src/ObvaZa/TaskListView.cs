/*
 * Lists the tasks of one type from the TaskInfoList in the view's data. For each task it requests
 * the rank, then adds a details TaskItem under Content with a TaskNormalData, the task and its
 * atlas icon. TaskDetails reads that data.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
	public class TaskListView : ShareView, IAutomationField
	{
		#region 元素声明

		[ViewField]
		RectTransform Content;

		#endregion

		AssetBundle icos;

		public TaskListView(string name)
			: base(name)
		{
			DontCache = true;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			icos = data.GetData<NormalData>().icos;

			TaskInfoList tasklist = data.GetData<TaskInfoList>();

			if (tasklist != null)
			{
				TitleName = tasklist.tasktype;

				foreach (var taskinfo in tasklist.list.Where(x => x.TaskType == tasklist.typeid))
				{
					DataModel dm = new DataModel();

					//请求个人任务信息
					if (tasklist.list.Contains(taskinfo))
					{
						Controller.Call<Routes>().GetTaskRank(taskinfo.TaskID, (RankInfo[] ranks) =>
						{
							TaskNormalData tnd = new TaskNormalData();
							// A student counts as complete when their LorePointID array is as long
							// as TotalLoreCount, for example 5 of 5.
							tnd.compeleteStudent = ranks.Where(x => x.LorePointID.Length == x.TotalLoreCount).ToArray();
							tnd.rankTotal = ranks;
							dm.AddData(tnd);

							taskinfo.sprite = ViewWrapper.atlasABPool["TaskIco.atlas"].LoadAsset<Sprite>(taskinfo.TaskType.ToString());
							taskinfo.IsHave = true;
							dm.AddData(taskinfo);

							var task = new TaskItem(TaskItemType.Details, dm);
							task.Created(Content, task.Show);
						});
					}
				}
			}
		}

	}
}
