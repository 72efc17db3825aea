/*
 * Shows one task's details from the TaskInfo in the view's data. Initialize fills the details tab
 * and, through DetailsPanel, fetches the layer tree and the task's lore points to build course
 * groups whose lore toggles open a source or web view, depending on role, task type and data
 * source. Selecting the second nav tab builds the rank table and, for a student found in it, their
 * own score and completion rate. OnEnable runs MakeData, which marks each lore toggle done or not
 * done from the user's source records, using loreItems from CreateCourseItem and pis from the
 * percentage request. The scan button opens a lore from a QR URL after checking its ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{ 
	public class TaskDetails : ScrollView, IAutomationField
	{
		#region 元素声明
		[ViewField]
		RectTransform Details;
		[ViewField]
		RectTransform Ranking;
		[ViewField]
		RectTransform TaskInfo;
		[ViewField]
		RectTransform AssessInfo;
		[ViewField]
		RectTransform Bottom;
		[ViewField]
		RectTransform ClassLabel;
		[ViewField]
		RectTransform TaskInfoContent;
		[ViewField]
		RectTransform Progress;
		[ViewField]
		RectTransform NoTimeItem;
		[ViewField]
		NavTags NavTags;

		[ViewTreeField("ViewPanel/Viewport/Content")]
		RectTransform Details_Down;
		[ViewTreeField("ViewPanel/Viewport/Content")]
		RectTransform Details_Top;

		[ViewField]
		Text RankNum;
		[ViewField]
		Text CourseName;
		[ViewField]
		Text TaskName;
		[ViewField]
		Text Score;
		[ViewField]
		Text Rate;
		[ViewField]
		Text Time;
		[ViewField]
		Text UserName;
		[ViewField]
		Text Course;
		[ViewField]
		Text Teacher;
		[ViewField]
		Text Task;
		[ViewField]
		Text Place;
		[ViewField]
		Text StartTime;
		[ViewField]
		Text EndTime;
		[ViewField]
		Text Percentage;

		[ViewField]
		Image Ico;
		[ViewField]
		Image PercentageIco;

		[ViewField]
		Button Scan;

		/// <summary>
		/// Templates that are cloned once per course block and once per lore point. Initialize
		/// hides them so that only the clones are visible.
		/// </summary>
		TaskInfo taskInfo;
		GameObject CourseLoresItem;
		Collapse CourseItem;
		Collapse LoreItem;

		/// <summary>
		/// Set later by the GetPercentage callback in Initialize, and null until that callback
		/// runs. RankingPanel, IsLoreComplate and LoreClick read it.
		/// </summary>
		PercentageInfo pis;
		/// <summary>
		/// Rebuilt by MakeData on every enable and passed on to the source view in LoreClick.
		/// </summary>
		LoresrcInfo loreinfo;

		/// <summary>
		/// Set by GoLore so that the next lore toggle event of a PaiXing_SJ task opens the lore.
		/// The student branch clears it after one use. Without it, a plain click only shows a
		/// prompt.
		/// </summary>
		bool scanState;
		#endregion

		/// <summary>
		/// Copied from the first rank row, or 0 when there are no rows. It is the divisor for the
		/// student's own score in PaiXing_KH and Q_A tasks.
		/// </summary>
		int totalLoreCount;

		List<Toggle> courseItems;
		/// <summary>
		/// Maps a lore point id to its toggle. CreateCourseItem fills it, and GoLore and MakeData
		/// read it.
		/// </summary>
		Dictionary<int, Toggle> loreItems = new Dictionary<int, Toggle>();

		public TaskDetails(string name)
			: base(name)
		{
			DontCache = true;
			// Automatic showing is switched off here. The percentage callback calls
			// ViewWrapper.WaitShow one frame after pis is set.
			AutoShow = false;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			taskInfo = data.GetData<TaskInfo>();

			TitleName = taskInfo.TaskName;

			CourseLoresItem = Details_Down.Find("CourseLoresItem").gameObject;
			CourseItem = CourseLoresItem.FindFree<Collapse>("CourseItem");
			LoreItem = CourseItem.FindFree<Collapse>("LoreItem");

			CourseLoresItem.SetActive(false);
			CourseItem.gameObject.SetActive(false);
			LoreItem.gameObject.SetActive(false);

			StartTime.text = string.Empty;

			// The second nav tab, which holds the ranking, is hidden when IsHave is false.
			if (!taskInfo.IsHave)
			{
				NavTags.FindChild<RectTransform>("Item (1)").gameObject.SetActive(false);
			}

			// For any type other than PaiXing_SJ the bottom bar is destroyed. The later `if
			// (Bottom)` checks rely on a destroyed Unity object comparing as null.
			if (taskInfo.TaskType != (int)EnumTaskType.PaiXing_SJ)
			{
				UnityEngine.Object.DestroyImmediate(Bottom.gameObject);
			}
			else
			{
				Bottom.gameObject.SetActive(true);
			}

			// Tab 0 shows the bottom bar again. Tab 1 hides it and rebuilds the ranking each time
			// it is selected.
			NavTags.ForeachChange((item) =>
			{
				if (item.index == 0)
				{
					if (Bottom)
						Bottom.gameObject.SetActive(true);
				}
				if (item.index == 1)
				{
					if (Bottom)
						Bottom.gameObject.SetActive(false);
					RankingPanel();
				}
			});

			Controller.Call<Routes>().GetPercentage((PercentageInfo[] datas) =>
			{
				// The local shadows the field, so the returned array is wrapped first and then
				// stored through this.pis.
				PercentageInfo pis = new PercentageInfo();
				pis.array = datas;
				this.pis = pis;
				RabbitUtility.WaitFrame(ViewWrapper.WaitShow);
			});

			Scan.onClick.AddListener(() =>
			{
				// Each click opens a new scan view and attaches its own callback.
				var view = Controller.Call<Page>().ShowScan(this);
				view.callback += (string value) =>
				{
					Debug.Log("TaskDetails.ScanCallBack:" + value);
					// Values from any other host are ignored silently. So are values without
					// "/schoollore/".
					if (value.Contains(Config.config.ServerUrl) || value.Contains("http://www.cloud-service.example/"))
					{
						if (value.Contains("/schoollore/"))
						{
							// The segment after the last "/schoollore/" must be "school/lore". For
							// example "12/345" gives ID_U 12, which must equal the user's Sid, and
							// ID_K 345, which must be one of the task's LorePointIDs.
							string[] lores = value.Split(new string[] { "/schoollore/" }, StringSplitOptions.RemoveEmptyEntries);
							string array_a = lores[lores.Length - 1];
							int ID_U = -1, ID_K = -1;
							string[] UIDarr = null;
							if (array_a.Contains("/"))
							{
								UIDarr = array_a.Split('/');
								if (UIDarr.Length != 2)
								{
									ModalUtility.NormalModal("扫描失败，不是对应任务的二维码！");
								}
								else if (int.TryParse(UIDarr[0], out ID_U) && int.TryParse(UIDarr[1], out ID_K))
								{
									if (ID_U == UserMger.Ins.User.Sid)
									{
										if (taskInfo.LorePointIDs.Contains(ID_K))
										{
											GoLore(ID_K);
										}
										else
										{
											ModalUtility.NormalModal("扫描失败，不是对应知识点的二维码！");
										}
									}
									else
									{
										ModalUtility.NormalModal("扫描失败，此二维码不属于自己院校!");
									}

								}
								else
								{
									ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
								}
							}
							else
							{
								ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
							}
						}
					}
				};
			});

			DetailsPanel();
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			MakeData();
		}

		void GoLore(int loreid)
		{
			scanState = true;
			// Invoking onValueChanged directly runs the listeners without changing isOn. scanState
			// lets the PaiXing_SJ branch open the lore.
			loreItems[loreid].onValueChanged.Invoke(true);
		}

		#region Panel
		void RankingPanel()
		{
			if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
			{
				// The "Top" summary is hidden for teachers. Only a student found in the ranking
				// gets it filled.
				Ranking.FindChild<RectTransform>("Top").gameObject.SetActive(false);
			}

			UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, Ico);
			CourseName.text = "课程名称：" + taskInfo.CourseName;
			TaskName.text = "任务名称：" + taskInfo.TaskName;

			// The second content child is cleared before a new table is created in it, because
			// this method runs on every selection of tab 1.
			aik.content.GetChild(1).ClearImmediate(1, true);
			var table = new Table("RankTable");
			table.style = TableStyle.striped;
			table.Created(aik.content.GetChild(1), () =>
			{
				table.Show();

				var header = table.CreateHtr();

				Controller.Call<Routes>().GetTaskRank(taskInfo.TaskID, (RankInfo[] datas) =>
				{
					int index = 0;
					int myuid = -1;
					int myrank = 0;
					totalLoreCount = datas.Length > 0 ? datas[0].TotalLoreCount : 0;

					foreach (var item in datas)
					{
						float score = 0f;
						// The score stays 0 when the total score or the lore count is 0, so there
						// is never a division by zero. Both formulas give TotalScore × 10 /
						// TotalLoreCount: for example 45 over 5 lores gives 90.00.
						if (item.TotalScore != 0f && item.TotalLoreCount != 0)
						{
							if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_KH || taskInfo.TaskType == (int)EnumTaskType.Q_A)
							{
								score = (item.TotalScore / item.TotalLoreCount) * 10;
							}
							else
							{
								score = (item.TotalScore * 100) / (item.TotalLoreCount * 10);
							}
						}

						var itr = table.CreateBtr();
						// Rank numbers start at 1 and follow the order in which the rows are
						// returned.
						itr.GetChild(0).FindChild<Text>().text = (++index).ToString();
						itr.GetChild(1).FindChild<Text>().text = item.RealName;
						itr.GetChild(2).FindChild<Text>().text = item.ClassName;
						itr.GetChild(3).FindChild<Text>().text = score.ToString("f2") + "分";
						itr.GetChild(4).FindChild<Text>().text = item.UseTime.FormatTime("HH:mm:ss");

						// Only the first row with the user's ID is kept. If there is none, myrank
						// stays 0 and no personal summary is built.
						if (item.Uid == UserMger.Ins.User.ID && myuid < 0)
						{
							myuid = item.Uid;
							myrank = index;
						}
					}

					if (UserMger.Ins.User.IdentityType == IdentityType.Student && myrank > 0)
					{
						Controller.Call<Routes>().GetLoresrcitem(taskInfo.TaskID, (LoresrcInfo[] infos) =>
						{
							// myrank is 1-based, so the student's own row is at myrank - 1.
							RankInfo rank = datas[myrank - 1];
							float score;
							if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_KH || taskInfo.TaskType == (int)EnumTaskType.Q_A)
							{
								// This branch divides by totalLoreCount from the first row, while
								// the other branch uses the row's own count.
								score = (rank.TotalScore / totalLoreCount) * 10;
							}
							else
							{
								score = (rank.TotalScore * 100) / (rank.TotalLoreCount * 10);
							}

							UserName.text = "姓名：" + rank.RealName;
							RankNum.text = string.Format("第 <size=120>{0}</size> 名", myrank.ToString());
							Score.text = score.ToString("f2") + "/" + 100;
							// This is a first value; it is overwritten below when ArticleView
							// percentages exist.
							Rate.text = score.ToString("f1") + "%";
							Time.text = rank.UseTime.FormatTime("HH:mm:ss");
							var pie = pis.array.Where(x => x.SourceTypeID == (int)EnumSourceType.ArticleView);

							if (pie.Count() > 0)
							{
								float countScore = 0f;
								int uid = UserMger.Ins.User.ID;
								int cid = rank.Cid;
								float percentage = 0;
								foreach (var item in pis.array)
								{
									if (item.SourceTypeID == (int)EnumSourceType.ArticleView && item.TaskTypeID == taskInfo.TaskType)
									{
										// Takes the first ArticleView percentage whose task type
										// matches, times 10. If none matches, percentage stays 0,
										// target is 0, and Rate shows "0%".
										percentage = item.Percentage * 10f;
										break;
									}
								}

								// For example, Percentage 2 and 5 lores give a target of 100.
								// ArticleView scores of the user summing to 40 then show "40.0%".
								float target = percentage * rank.TotalLoreCount;

								foreach (var item in infos)
								{
									// Only the current user's ArticleView records for the rank
									// row's Cid are summed.
									if (item.Uid == uid && item.Cid == cid && item.SourceTypeID == (int)EnumSourceType.ArticleView)
									{
										countScore += item.Score;
									}
								}

								if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_KH || taskInfo.TaskType == (int)EnumTaskType.Q_A)
								{
									Rate.text = score.ToString("f1") + "%";
								}
								else
								{
									if (target == 0)
									{
										Rate.text = "0%";
									}
									else
									{
										Rate.text = ((countScore * 100) / target).ToString("f1") + "%";
									}
								}
							}
							else
							{
								// 由于任务多选题型没有文章启发分，所以不显示学习完成度
								Rate.transform.parent.gameObject.SetActive(false);
							}
						});
					}
				});
			});
		}

		void DetailsPanel()
		{
			// A task without a time window hides the start and end rows and shows NoTimeItem
			// instead.
			if (!taskInfo.IsHaveTime())
			{
				StartTime.transform.parent.gameObject.SetActive(false);
				EndTime.transform.parent.gameObject.SetActive(false);
				NoTimeItem.gameObject.SetActive(true);
			}
			else
			{
				StartTime.transform.parent.gameObject.SetActive(true);
				EndTime.transform.parent.gameObject.SetActive(true);
				StartTime.text = taskInfo.GetStartTime();
				EndTime.text = taskInfo.GetEndTime();
			}

			if (UserMger.Ins.User.IdentityType == IdentityType.Student)
			{
				if (taskInfo.TaskType == (int)EnumTaskType.GuanGai_KH)
				{
					// GuanGai_KH measures progress by score. Other types measure it by source
					// points: 3 of 4 gives a fill of 0.75 and "75%". The `* 1f` avoids integer
					// division.
					PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
					Percentage.text = taskInfo.CurrentScore.ToString("F1");
				}
				else
				{
					PercentageIco.fillAmount = taskInfo.CurrentSrcPoint * 1f / taskInfo.TotalSrcPoint;
					Percentage.text = ((int)(PercentageIco.fillAmount * 100)) + "%";
				}
			}
			else
			{
				// A teacher sees completed students over UserCount: 6 of 24 gives 0.25 and
				// "25.0%". The TaskNormalData comes from TaskListView.
				PercentageIco.fillAmount = (float)(data.GetData<TaskNormalData>().compeleteStudent.Length) / (float)(taskInfo.UserCount);
				Percentage.text = string.Format("{0}{1}{2}", "<size=24>", (PercentageIco.fillAmount * 100).ToString("f1"), "%</size>");
				Progress.gameObject.SetActive(true);
			}


			Course.text = taskInfo.CourseName;
			if (string.IsNullOrEmpty(taskInfo.ClassName))
				Teacher.text = taskInfo.TeacherName;
			else
			{
				// With several comma-separated classes, only the first is shown, followed by
				// ",...".
				var classarr = taskInfo.ClassName.Split(',');
				if (classarr.Length == 1)
					Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, taskInfo.ClassName);
				else
					Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, (classarr[0] + ",..."));
			}
			Task.text = taskInfo.TaskName;
			if (taskInfo.TaskType == (int)EnumTaskType.GuanGai_KH)
			{
				Place.text = string.Empty;
				Place.transform.parent.gameObject.SetActive(true);
			}

			if (taskInfo.TaskContent == null)
			{
				TaskInfoContent.FindChild<Text>().text = "任务要求：无";
			}
			else
			{
				TaskInfoContent.FindChild<Text>().text = "任务要求：" + taskInfo.TaskContent;
			}

			ClassLabel.FindChild<Text>().text = "班级信息：" + taskInfo.ClassName;

			// ArtIDs is reordered together with LorePointIDs so the two lists stay parallel.
			if (taskInfo.ArtIDs != null && taskInfo.ArtIDs.Count() == taskInfo.LorePointIDs.Count)
			{
				// Orders the art ids by their lore ids before the lore ids are sorted. For
				// example, ids [30,10,20] with arts [a,b,c] become [10,20,30] with [b,c,a].
				// LoreClick relies on this pairing when it looks up an art by the lore's index. If
				// ArtIDs is null or its length differs, only LorePointIDs is sorted.
				var arts = Enumerable.Range(0, taskInfo.LorePointIDs.Count).OrderBy(k => taskInfo.LorePointIDs[k]).Select(k => taskInfo.ArtIDs[k]).ToList();
				for (int i = 0; i < arts.Count; i++)
					taskInfo.ArtIDs[i] = arts[i];
			}
			taskInfo.LorePointIDs.Sort(); //by id

			SourceSqlDataMger.Instance.Get((LayerTree[] datas) =>
			{
				List<LayerTree> lst = new List<LayerTree>();

				Controller.Call<Routes>().GetTaskLore((TaskLore[] lores) =>
				{
					var tasklores = lores.Where(x => x.TaskID == taskInfo.TaskID);

					foreach (var loreID in tasklores)
					{
						// Each lore of this task is matched to the first tree row whose id3 equals
						// its lore point id. First throws when there is no such row.
						var dgdata = datas.Where(x => x.id3 == loreID.LorePointId).First();
						lst.Add(dgdata);
					}

					var layer = Layer.SqlDataToTreeData_Three(lst.ToArray());

					CreateCourseItem(layer);
				});
			});
		}

		#endregion

		/// <summary>
		/// Resets both collections. It flattens the second tree level and builds one block per
		/// third-level node, titled "second, third", with one lore toggle for each of that node's
		/// children.
		/// </summary>
		void CreateCourseItem(Layer layer)
		{
			courseItems = new List<Toggle>();
			loreItems = new Dictionary<int, Toggle>();
			List<Layer> layers = new List<Layer>();
			foreach (var item in layer.lst)
			{
				foreach (var item1 in item.lst)//子集中的每个父级的子集
				{
					layers.Add(item1);
				}
			}

			foreach (var item in layers)
			{
				foreach (var item1 in item.lst)
				{
					var courseloreItem = Details_Down.AddChild(CourseLoresItem);
					var courseItem = courseloreItem.transform.GetChild(0).AddChild(CourseItem.gameObject);
					courseItem.FindChild<Text>("toggle/Text").text = $"{item.name}，{item1.name}";

					Toggle ctgle = courseItem.FindChild<Toggle>("toggle");
					// The course toggles in a block share that block's ToggleGroup.
					ctgle.group = courseloreItem.transform.GetChild(0).GetComponent<ToggleGroup>();
					courseItem.SetActive(true);
					courseItem.GetComponent<Collapse>().ResetPreferredHeight();

					foreach (var item2 in item1.lst)
					{
						var loreitem1 = courseItem.FindChild<RectTransform>("Items").AddChild(LoreItem.gameObject);
						var ltgle = loreitem1.FindChild<Toggle>("toggle");
						ltgle.FindChild<Text>(string.Empty).text = item2.name;
						// The toggle's name holds the lore id, and MakeData parses it back with
						// ToInt.
						ltgle.name = item2.id.ToString();
						loreitem1.SetActive(true);

						//知识点切换的时候

						ltgle.onValueChanged.AddListener((bool state) =>
						{
							// After the end time a notice is shown and the click still proceeds.
							// Before the start time the click stops after the notice.
							if (taskInfo.IsHaveTime())
							{
								if (DateTime.Now > Convert.ToDateTime(taskInfo.EndTime))
								{
									ModalUtility.Nonmodal("任务作答时间已过，您的作答将不再记录成绩");
								}
								else if (DateTime.Now < Convert.ToDateTime(taskInfo.StartTime))
								{
									ModalUtility.Nonmodal("任务作答时间未到，请您耐心等待");
									return;
								}
							}

							#region 教师View
							// Teachers always open the lore as a NormalLore source, whatever the
							// task type.
							if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
							{
								SourceInfo sourceInfo = new SourceInfo();
								sourceInfo.sid = item2.sid;
								sourceInfo.tid = item2.id;
								sourceInfo.select = SelectSourceType.NormalLore;
								LayerInfo layerinfo = new LayerInfo();
								layerinfo.SmallName = string.Empty;

								Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(sourceInfo, layerinfo));
							}
							#endregion

							#region 学生View
							else
							{
								if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_SJ)
								{
									if (UserMger.Ins.User.IdentityType == IdentityType.Student)
									{
										if (scanState)
										{
											LoreClick(item1, item2);
											scanState = false;
										}
										else
										{
											ModalUtility.NormalModal("请点击下方扫描二维码打开对应知识点。");
										}
									}
								}
								else if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_KH || taskInfo.TaskType == (int)EnumTaskType.Q_A || taskInfo.TaskType == (int)EnumTaskType.Survey)
								{
									if (UserMger.Ins.User.IdentityType == IdentityType.Student)
									{
										// PaiXing_KH, Q_A and Survey lores are not opened here; a
										// prompt points to the PC instead.
										ModalUtility.NormalModal("请到PC端作答！");
									}
									else
									{
										ModalUtility.NormalModal("请到PC端查看详情！");
									}
								}
								else
								{
									if (UserMger.Ins.User.IdentityType == IdentityType.Student)
									{
										LoreClick(item1, item2);
									}
								}
							}
							#endregion

						});

						// If a lore id appears twice, the first toggle is kept.
						if (!loreItems.ContainsKey(item2.id))
							loreItems.Add(item2.id, ltgle);
					}

					courseloreItem.SetActive(true);
					courseItems.Add(ctgle);
				}
			}

			// After 30 frames every course toggle is switched on, and the list is then emptied.
			RabbitUtility.WaitFrame(() =>
			{
				foreach (var item in courseItems)
				{
					item.isOn = true;
				}
				courseItems.Clear();
			}, 30);
		}

		void LoreClick(Layer item1, Layer item2)
		{
			LayerInfo layerinfo = new LayerInfo();
			layerinfo.Name = item1.name;
			layerinfo.SmallName = item2.name;

			SourceInfo sourceInfo = new SourceInfo();
			sourceInfo.sid = item2.sid;
			sourceInfo.tid = item2.id;
			sourceInfo.select = SelectSourceType.TaskLore;

			// SchoolLore opens the source view with pis and loreinfo. WebLore opens the article at
			// the same index as the lore id. Any other source id does nothing.
			if (taskInfo.DataSourceID == (int)EnumDataSourceType.SchoolLore)
			{
				Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(layerinfo, sourceInfo, taskInfo, pis, loreinfo));
			}
			else if (taskInfo.DataSourceID == (int)EnumDataSourceType.WebLore)
			{
				MatchArticleInfo ai = new MatchArticleInfo();
				ai.ArtID = taskInfo.ArtIDs[taskInfo.LorePointIDs.IndexOf(item2.id)];
				ai.Title = item2.name;

				SourceInfo si = new SourceInfo();
				si.tid = item2.id;

				Controller.Call<Page>().ToShowWebView(this, DataModel.CreateDatas(ai, taskInfo, si));
			}
		}

		void MakeData()
		{
			// Starts a fresh set for each task lore id. The sets keep repeated source types of one
			// lore from counting twice.
			loreinfo = new LoresrcInfo();
			foreach (var item in taskInfo.LorePointIDs)
			{
				if (!loreinfo.myloreSrc.ContainsKey(item))
					loreinfo.myloreSrc.Add(item, new HashSet<int>());
			}

			Controller.Call<Routes>().GetLoresrcitem(taskInfo.TaskID, (LoresrcInfo[] infos) =>
			{
				int uid = UserMger.Ins.User.ID;
				int cid = taskInfo.Cid;
				foreach (var item in infos)
				{
					if (item.Uid == uid && item.Cid == cid)
						loreinfo.myloreSrc[item.LorePointId].Add(item.SourceTypeID);
				}
				Debug.Log(loreinfo.myloreSrc);

				foreach (var item in loreItems)
				{
					int labelfrom = item.Value.name.ToInt();
					// Both markers are hidden first, and only students get one of them shown
					// again.
					item.Value.FindChild<RectTransform>("Complate").gameObject.SetActive(false);
					item.Value.FindChild<RectTransform>("NoDone").gameObject.SetActive(false);

					if (UserMger.Ins.User.IdentityType == IdentityType.Student)
					{
						if (taskInfo.TaskType == (int)EnumTaskType.PaiXing_KH || taskInfo.TaskType == (int)EnumTaskType.Q_A)
						{
							// For PaiXing_KH and Q_A, any record of this user on the lore marks it
							// complete, whatever its Cid. Otherwise neither marker shows.
							if (infos.Length == 0)
							{
								item.Value.FindChild<RectTransform>("Complate").gameObject.SetActive(false);
							}
							else
							{
								foreach (var item1 in infos)
								{
									if (item1.LorePointId == item.Key && item1.Uid == UserMger.Ins.User.ID)
									{
										item.Value.FindChild<RectTransform>("Complate").gameObject.SetActive(true);
									}
								}
							}
						}
						else
						{
							if (IsLoreComplate(labelfrom, taskInfo.TaskType))
							{
								item.Value.FindChild<RectTransform>("Complate").gameObject.SetActive(true);
							}
							else
							{
								item.Value.FindChild<RectTransform>("NoDone").gameObject.SetActive(true);
							}
						}
					}
				}
			});
		}

		bool IsLoreComplate(int loreid, int taskType)
		{
			bool state = false;
			// A lore is complete when its count of distinct source types equals pis.GetSrcCount
			// for the task type, for example 3 of 3. The check needs pis to be set already.
			state = loreinfo.myloreSrc[loreid].Count == pis.GetSrcCount(taskType);
			return state;
		}

		protected override void OnShowed()
		{
			base.OnShowed();
		}
	}
}
