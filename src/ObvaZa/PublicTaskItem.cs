/*
 * Shows one competition module as a card and decides where a click on it leads. Initialize wires
 * the click and fills the card from the TaskInfo. Show sets Answered and InTask, partly from an
 * asynchronous server reply. OnClick and CheckAllow read those flags to open the answer view or
 * show a notice. A click that arrives before the reply still sees InTask as false. A countdown
 * timer is created only when the start time lies ahead, and OnEnable and OnDisable resume and
 * pause it.
 */
using Mono.Data.Sqlite;
using BralaDor;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RabbitSQLite;

namespace ObvaZa
{
    // 公共考试类
    public class PublicTaskItem : ViewItem, IAutomationField
    {
		#region 控件
		[ViewField]
		private Text TaskName;

		[ViewField]
		private Text IsStart;

		[ViewField]
		private Text Num;

		[ViewField]
		private Image mAnswered;

		[ViewField]
		private Image Matching;

		[ViewField]
		private Image Wating;

		[ViewField]
		private Image Finished;
		#endregion

		#region 字段与属性
		private TaskInfo taskitem;

		private bool Answered;

		private bool InTask; // 是否已经获取到权限

		private System.Timers.Timer timer;
		#endregion

		#region 构造方法
		public PublicTaskItem(TaskInfo taskitem)
		{
			this.taskitem = taskitem;
		}
		#endregion

		#region 成员方法
		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			UnityUtility.SetClick(ahp.GetComponent<Button>(), OnClick);

			LoadNormalData();
		}

		public override void Show()
		{
			base.Show();

			// Matched marks the task as already answered, which OnClick later uses to block a
			// second entry for most users.
			if (taskitem.Matched)
			{
				Answered = true;
			}

			if (taskitem.MatchedTask)
			{
				mAnswered.gameObject.active = true;
			}
			else
			{
				// Only when no match record is flagged locally does the server get asked; a reply
				// whose json is the text "false" sets InTask, which OnClick then passes to
				// CheckAllow.
				Controller.Call<Routes>().CheckUserMatchTask(UserMger.Ins.User.ID, taskitem.TaskID, (data) =>
				{
					if (data.json == "false")
					{
						InTask = true;
					}
				});
			}
		}

		private void OnClick(Button arg0)
		{
			Debug.LogError(taskitem.TaskID);
			// This one user ID skips every check and opens the answer view directly.
			if (UserMger.Ins.User.ID == 47)
			{
				Controller.Call<Page>().ToMatchExaminationAnswerView(this, DataModel.CreateDatas(taskitem));
				return;
			}
			// An answered task shows a notice, except for one user ID that goes through the normal
			// permission check again.
			if (Answered)
			{
				if (UserMger.Ins.User.ID == 2550)
				{
					CheckAllow(InTask);
				}
				else
				{
					ModalUtility.NormalModal("您已完成本次竞赛作答，请耐心等待公布成绩！");
				}
				return;
			}
			CheckAllow(InTask);

		}

		private void CheckAllow(bool InTask)
		{
			// The true branch registers the user through the server before entering; the false
			// branch only checks the task's time window.
			if (InTask)// false 表示我拿到了权限
			{
				Controller.Call<Routes>().GetBlockUser(UserMger.Ins.User.ID, (data) =>
				{
					// Registration goes ahead if the block-user query succeeds or the user's Sid
					// equals the listed value; otherwise a notice is shown and nothing else
					// happens.
					if (data.Success() || UserMger.Ins.User.Sid == 2550)
					{
						Controller.Call<Routes>().AddUserMatchTask(UserMger.Ins.User.ID, taskitem.TaskID, (result) =>
						{

							// The view opens only when the add call reports error "0"; any other
							// result is silently ignored.
							if (result.error == "0")
							{
								InTask = true;
								Controller.Call<Page>().ToMatchExaminationAnswerView(this, DataModel.CreateDatas(taskitem));
							}
						});
					}
					else
					{
						ModalUtility.NormalModal("您未报名参加此次毕设大赛！暂无权限进入该场考试");
					}
				});
			}
			else// true表示我没有权限
			{
				// A task with no time window is entered at once; otherwise entry needs a started,
				// not yet finished task, and the two notices cover ended and not-yet-started
				// tasks.
				if (!taskitem.IsHaveTime())
				{
					Controller.Call<Page>().ToMatchExaminationAnswerView(this, DataModel.CreateDatas(taskitem));
					return;
				}
				// 考试时间判断
				if (taskitem.IsStart() && !taskitem.IsOverTime())
				{

					Controller.Call<Page>().ToMatchExaminationAnswerView(this, DataModel.CreateDatas(taskitem));
				}
				else if (taskitem.IsOverTime())
				{
					ModalUtility.NormalModal("竞赛已结束！");
				}
				else
				{
					ModalUtility.NormalModal("竞赛时间未到，请耐心等待！");
				}
			}
		}

		public override void LoadNormalData()
		{
			base.LoadNormalData();

			// The badge letter is the ASCII character BlockID + 64, so block 1 shows "A", block 2
			// shows "B" and block 7 shows "G".
			TaskName.text = GetTaskName(taskitem.BlockID);
			Num.text = (char)(taskitem.BlockID + 64) + "";
			Num.color = NumColor(taskitem.BlockID);
			// 判断考试时间
			if (!taskitem.IsHaveTime())
			{
				// The four branches mirror CheckAllow's time checks, so the card's label matches
				// what a click will do.
				IsStart.text = "练习进行中";
				Matching.gameObject.SetActive(true);
			}
			else if (taskitem.IsStart() && !taskitem.IsOverTime())
			{
				IsStart.text = "竞赛进行中";
				Matching.gameObject.SetActive(true);
			}
			else if (taskitem.IsOverTime())
			{
				IsStart.text = "竞赛已结束";
				Finished.gameObject.SetActive(true);
			}
			else
			{
				Wating.gameObject.SetActive(true);//等待

				// If StartTime does not parse as "yyyy-MM-dd HH:mm:ss", no timer is made and the
				// label keeps its prefab text.
				DateTime dt;
				// 计时器
				if (DateTime.TryParseExact(taskitem.StartTime, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dt))
				{
					ahp.gameObject.SetActive(true);
					// Each tick shows the time left as whole hours, minutes and seconds with no
					// zero padding; 1 day 2 h 3 min 4 s left shows "26：3：4". Once the start
					// passes, the label switches to in progress.
					timer = RabbitUtility.LoopTimer(1, (a) =>
					{
						if (DateTime.Now.Ticks < dt.Ticks)
						{
							TimeSpan ts = dt - DateTime.Now;
							IsStart.text = string.Format("距离开始时间\n\n<color=black>{0}：{1}：{2}</color>", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
						}
						else
						{
							IsStart.text = "竞赛进行中";
							Matching.gameObject.SetActive(true);
						}
					});
				}
			}
		}

		/// <summary>
		/// Maps a block index to its display label with size markup; indexes outside 1 to 7 give
		/// the unknown-module text.
		/// </summary>
		public static string GetTaskName(int index)
		{
			string result = string.Empty;
			switch (index)
			{
				case 1:
					result = "没有A模块，别下发";
					break;
				case 2:
					result = "<size=36>BIM</size>\n机电设计与建模";
					break;
				case 3:
					// 模块3 BIM三维建模及模拟动画
					result = "<size=36>BIM</size>\n三维建模及模拟动画";
					break;
				case 4:
					// 模块4 BIM 招标控制价文件编制
					result = "<size=36>BIM</size>\n招标控制价文件编制";
					break;
				case 5:
					// 模块5 BIM 技术标编制
					result = "<size=36>BIM</size>\n技术标编制";
					break;
				case 6:
					// 模块6 BIM 招投标管理
					result = "<size=36>BIM</size>\n招投标管理";
					break;
				case 7:
					// 模块7 BIM 施工过程管理
					result = "<size=36>BIM</size>\n施工过程管理";
					break;
				default:
					result = "未知模块";
					break;
			}
			return result;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The timer exists only for cards still waiting to start, hence the null check.
			if (timer != null)
			{
				timer.Start();
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (timer != null)
			{
				timer.Stop();
			}
		}
		// 是否是超级管理员
		private bool IsSuperManager()
		{
			return true;
		}

		/// <summary>
		/// Picks the badge color per block; components are divided by 255 to turn byte values into
		/// Unity's 0 to 1 range, and unknown blocks get white.
		/// </summary>
		private Color NumColor(int i)
		{
			Color color = new Color();
			switch (i)
			{
				case 1:
					color = new Color(197f / 255f, 12f / 255f, 110f / 255f);
					break;
				case 2:
					color = new Color(4f / 255f, 55f / 255f, 171f / 255f);
					break;
				case 3:
					color = new Color(1f / 255f, 0.78070176f, 171f / 255f);
					break;
				case 4:
					color = new Color(164f / 255f, 0f / 255f, 0f / 255f);
					break;
				case 5:
					color = new Color(236f / 255f, 158f / 255f, 0f / 255f);
					break;
				case 6:
					color = new Color(70f / 255f, 10f / 255f, 255f / 255f);
					break;
				case 7:
					color = new Color(109f / 255f, 255 / 255f, 0f);
					break;
				default:
					color = Color.white;
					break;
			}
			return color;
		}
		#endregion

	}
}
