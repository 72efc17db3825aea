/*
 * Lets the user pick one question type (single or multiple choice), set its score and pick
 * questions for a task. The dropdown index plus one is the type ID used to count ExamInfos. That
 * count is written as "/n" into SelectTypeNum and read back before questions can be chosen.
 * Choosing questions builds a two-level course tree from _layerTree and the LayerTree rows loaded
 * in Initialize, then opens the selection page. Picked topics are merged into SelectedInfos.
 * changeValue fires on type, score, count and removal changes so the owner can recompute totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RabbitSQLite;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
namespace ObvaZa
{
    public class SelectTypeItem : ViewItem, IAutomationField
    {
		#region 控件
		[ViewField]
		private Dropdown SelectType;

		[ViewField]
		private InputField SelectSingle;

		[ViewField]
		private InputField SelectSingleScore;

		[ViewField]
		private Text SelectSingleText;

		[ViewField]
		private Text SelectTypeNum;

		[ViewField]
		private Button SelectTypeDelete;

		[ViewField]
		private Button btnSelectTopics;
		#endregion

		private TaskInfo taskinfo;

		private List<TopicInfo> topics = new List<TopicInfo>();

		private Dictionary<int, List<TopicInfo>> dicTopic;

		private List<LayerTree> _layerTree;

		private LayerTree[] Layer;

		#region 事件
		public UnityAction<int> callBack;

		public UnityAction changeValue;

		public UnityAction Delete;
		#endregion
		#region 数据
		public List<TopicInfo> ExamInfos;

		public HashSet<TopicInfo> SelectedInfos;

		public int value; // 默认值 不同题型

		public int Amount;

		public float Score;
		#endregion

		/// <summary>
		/// The dictionary, layer list, topic list and task are kept as given; the layer list and
		/// task are passed to the selection page later.
		/// </summary>
		public SelectTypeItem(Dictionary<int, List<TopicInfo>> dicTopic, List<LayerTree>_layerTree,List<TopicInfo> topics,TaskInfo taskinfo)
		{
			this.dicTopic = dicTopic;
			this._layerTree = _layerTree;
			this.topics = topics;
			this.taskinfo = taskinfo;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			// The LayerTree rows arrive asynchronously into Layer, and the question picker needs
			// them to build its tree.
			SourceSqlDataMger.Instance.Get<LayerTree>((datas) =>
			{
				this.Layer = datas;

			});

			// 填充下拉列表
			Dropdown.OptionData option1 = new Dropdown.OptionData("单选");
			SelectType.options.Add(option1);
			Dropdown.OptionData option2 = new Dropdown.OptionData("多选");
			SelectType.options.Add(option2);

			 
			SelectType.RefreshShownValue();
			// Both branches store index + 1 as the type ID, so "单选" is 1 and "多选" is 2, and
			// refresh the count before notifying callBack.
			SelectType.onValueChanged.AddListener((index) =>
			{
				switch (index)
				{
					case 0:
						{
							value = index + 1;
							SelectSingleText.text = "单选";
							SetTypeNum(value);
							if (callBack != null)
							{
								callBack(index + 1);
							}
							else
							{
								// it means is PublicTaskChoose
							};
							break;
						}
					case 1:
						{
							value = index + 1;
							SelectSingleText.text = "多选";
							SetTypeNum(value);
							if (callBack != null)
							{
								callBack(index + 1);
							}
							else
							{
								// it means is PublicTaskChoose
							};
							break;
						}
					default:
						break;
				}
			});

			// 删除该题型
			SelectTypeDelete.onClick.AddListener(() =>
			{
				Destroy();
			});

			// 改变题型分值
			SelectSingleScore.onValueChanged.AddListener((s) =>
			{
				// A score that does not parse leaves Score at 0, because TryParse sets its out
				// value to 0 on failure.
				float.TryParse(s, out Score);
				if (changeValue != null)
				{
					changeValue();
				}
			});

			// 选择试题
			btnSelectTopics.onClick.AddListener(() =>// 全部课程的 小类筛选 和 头部课程类别   ————头部的是不能选中的,只能看见
			{
				// 筛选类型【单选  多选.......】
				int type = SelectType.value + 1;

								// Builds the course tree: one node per course from _layerTree
								// (id1, name1), each with the distinct id2/name2 categories from
								// Layer rows that share its id1.
								Layer data = new Layer();
								data.lst = new List<Layer>();
								foreach (var usu in _layerTree)
								{
									Layer layer = new Layer();
									layer.id = usu.id1;
									layer.name = usu.name1;
									foreach (var item in Layer)
									{
										if (item.id1==layer.id)
										{
											Layer l1 = new Layer();
											l1.id = item.id2;
											l1.name = item.name2;
											// Rows repeat category ids, so IsHaveLayer keeps
											// duplicates out; rows (1,10), (1,10) and (1,11) give
											// course 1 the children 10 and 11.
											if (!IsHaveLayer(layer, item.id2))
											{
												layer.lst.Add(l1);
											}
										}
									}
									data.lst.Add(layer);
								}//课程选择截至【树】

				// Reads back the "/n" text written by SetTypeNum; "/5" gives 5, and 0 means the
				// selected courses hold no question of this type.
				int showNum = int.Parse(SelectSingle.FindChild<Text>("SelectTypeNum").text.Replace("/", string.Empty));
				if (showNum == 0)
				{
					ModalUtility.NormalModal("当前所选课程下暂无此类型题目！！！");
					return;
				}
				
				//查询类别【课程类别+知识点】+类型 （可以多选）
				// 1.

				ExTypeInfo mType = new ExTypeInfo();
				mType.type = type;

				// 2.
				// 构建大纲按钮状态 (课程+课程类别 -> 单选按钮)
				SelectedInfos selectedInfos = new SelectedInfos();
				// The set is created on first use so the page and the callback below share the
				// same collection.
				if (this.SelectedInfos!=null)
				{
					selectedInfos.selectedTopics = this.SelectedInfos.ToList();
					//整块课程，单选题【4，3，6】有选题操作的时候，会顺序进入上下不同课程的全部类别数量的【5，2，5】单选题
				}
				else
				{
					this.SelectedInfos = new HashSet<TopicInfo>();
					selectedInfos.selectedTopics = this.SelectedInfos.ToList();
				}

				// 在服务器推出的大纲显示筛选的小类
				// 只有这里会查询数据库 json化之后就一直用
				ExaminationSelectTopcis e = Controller.Call<Page>().ToExaminationSelectTopcis(this, DataModel.CreateDatas(taskinfo, data, mType, selectedInfos));
				List<TopicInfo> rangeTopics = new List<TopicInfo>();
				// Picked topics are added to the set, which drops duplicates by TopicInfo's
				// equality. The shown number is the set's size, but Amount is only the latest
				// batch; with 3 held and 4 picked, 1 of them repeated, the label shows 6 and
				// Amount is 4.
				e.getExamRange += ((List < TopicInfo > topics) =>
				{
					foreach (var item in topics)
					{
						this.SelectedInfos.Add(item);
					}

					SelectSingle.FindChild<Text>("SelectedTopicNum").text = this.SelectedInfos.Count.ToString();

					Amount = topics.Count;//选中题目数量
				});
			});

			Refresh();
		}

		/// <summary>
		/// changeValue runs before Delete so the owner can recompute totals while it still lists
		/// this item.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			if (changeValue!=null)
			{
				changeValue();
			}

			if (Delete != null)
			{
				Delete();
			}
		}

		private void Refresh()
		{
			SelectType.RefreshShownValue();
			SelectSingleText.text = "单选";
			SetTypeNum(SelectType.value + 1);

		}

		/// <summary>
		/// Recounts the available questions for the current type from ExamInfos.
		/// </summary>
		public void RefreshItem(List<LayerTree> layerTree)
		{
			SetTypeNum(SelectType.value + 1);
		}
		/// <summary>
		/// Counts the given topics whose TypeID matches the selected type and shows the count as
		/// "/n" in TypeNum.
		/// </summary>
		public void RefreshItem(List<TopicInfo> ExamRand)
		{
			var SingleExamRand = from x in ExamRand where x.TypeID == SelectType.value + 1 select x;
			SelectSingle.FindChild<Text>("TypeNum").text = "/" + SingleExamRand.Count();
		}

		private void SetTypeNum(int value)
		{
			// The "/n" format written here is what the select-topics click parses, so both must
			// change together.
			SelectSingle.FindChild<Text>("SelectTypeNum").text = "/" + (from x in ExamInfos where x.TypeID == value select x).Count();

			if (changeValue != null)
			{
				changeValue();
			}
		}

		private bool IsHaveLayer(Layer layer, int id)
		{
			foreach (var item in layer.lst)
			{
				if (item.id==id)
				{
					return true;
				}
			}
			return false;
		}
	}
}
