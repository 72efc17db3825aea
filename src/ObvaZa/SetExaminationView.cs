/*
 * Builds the create-paper screen, where an exam is made either by random draw from chosen
 * knowledge points or by hand-picked topics, with NavTags switching between the two panels.
 * Initialize loads the LayerTree rows and all topics through callbacks and indexes topics by id0
 * and id1. Picking knowledge points fills layerTreeLst, and RefreshExamRange turns that into
 * ExamRange, from which the "/N" type limits and item counts are refreshed. Score totals come from
 * the shared single and singleScore fields plus each added type item's Amount × Score. The create,
 * next and preview buttons pack the state into ExTypeInfo objects and hand them on with taskinfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using RabbitSQLite;
using UnityEngine.Events;

namespace ObvaZa
{
	/// <summary>
	/// 创建考试界面
	/// </summary>
	public class SetExaminationView : ScrollView, IAutomationField
	{
		//随机生成题目下拉按钮
		[ViewField]
		private Dropdown RandomType;
		//选择题目下拉按钮
		[ViewField]
		private Dropdown SelectType;
		//难度下拉按钮
		[ViewField]
		private Dropdown Difficulty;
		//随机生成界面单选个数input
		[ViewField]
		private InputField RandomSingle;
		//选择题目界面单选个数input
		[ViewField]
		private InputField SelectSingle;
		//随机生成界面单选分数input
		[ViewField]
		private InputField RandomSingleScore;
		//选择题目界面选择分数input
		[ViewField]
		private InputField SelectSingleScore;
		//随机生成界面总分数text
		[ViewField]
		private Text RandomScoreText;
		//选择题目界面总分数text
		[ViewField]
		private Text SelectScoreText;
		//随机生成界面单选分数text
		[ViewField]
		private Text RandomSingleText;
		//选择题目界面分数text
		[ViewField]
		private Text SelectSingleText;
		//随机生成界面单选数量text
		[ViewField]
		private Text RandomTypeNum;
		//选择题目界面单选数量text
		[ViewField]
		private Text SelectTypeNum;
		//选择题目界面已选题目数量text
		[ViewField]
		private Text SelectedTopicNum;
		//选择知识点按钮
		[ViewField]
		private Button RandomSubjectSelect;
		//选择知识点按钮
		[ViewField]
		private Button SelectSubjectSelect;
		//创建试卷按钮
		[ViewField]
		private Button RandomCreate;
		//随机生成界面增加题型按钮
		[ViewField]
		private Button RandomTypeAdd;
		//选择题目界面选择知识点按钮
		[ViewField]
		private Button RandomSelectLorePoint;
		//选择题目界面选择题目按钮
		[ViewField]
		private Button SelectTopics;
		//选择题目界面增加题型按钮
		[ViewField]
		private Button SelectTypeAdd;
		//创建按钮
		[ViewField]
		private Button Create;
		//预览按钮
		[ViewField]
		private Button Preview;
		//下一步按钮
		[ViewField]
		private Button Next;
		//随机生成界面知识点条目开启区域
		[ViewField]
		private RectTransform RandomSubjectContent;
		//选择题目界面知识点条目开启区域
		[ViewField]
		private RectTransform SelectSubjectContent;
		//随机生成界面题型条目开启区域
		[ViewField]
		private RectTransform RandomTypeContent;
		//选择题目界面题型条目开启区域
		[ViewField]
		private RectTransform SelectTypeContent;
		//随机生成界面
		[ViewField]
		private RectTransform RandomPanel;
		//选择题目界面
		[ViewField]
		private RectTransform SelectPanel;
		//切换随机生成或者选择题目
		[ViewField]
		private NavTags NavTags;

		public UnityAction callback;


		//随机生成界面单选个数
		private int single;
		//单选分数
		private float singleScore;
		/// <summary>
		/// Taken from the view's data in Initialize. Its AssessInfos list is cleared or replaced
		/// before the task is handed to the next page.
		/// </summary>
		private TaskInfo taskinfo;
		//LayerTree列表
		private LayerTree[] Layer;

		/// <summary>
		/// Every topic returned by GetAssessInfos. It stays null until that callback runs, and
		/// RefreshExamRange reads it whenever a row carries lore points.
		/// </summary>
		private TopicInfo[] topics;
		//知识点集合
		private HashSet<string> name0 = new HashSet<string>();
		//第一次增加的类型的条目列表
		private List<int> typeLst = new List<int>();
		//第一次增加的类型的条目数量列表
		private List<int> amountLst = new List<int>();
		//第一次增加的类型的条目分数列表
		private List<float> scoreLst = new List<float>();
		//combine知识点的列表
		private Dictionary<int, List<TopicInfo>> dicID0Topic = new Dictionary<int, List<TopicInfo>>();
		//combine layer知识点的列表
		private Dictionary<int, List<LayerTree>> dicLayer = new Dictionary<int, List<LayerTree>>();
		/// <summary>
		/// Topics grouped by the id1 of the first LayerTree row whose id3 equals the topic's
		/// LoreID. Keys are created lazily, so an id1 with no topics has no entry.
		/// </summary>
		private Dictionary<int, List<TopicInfo>> dicId1Topic = new Dictionary<int, List<TopicInfo>>();
		private List<int> id1Lst = new List<int>();
		/// <summary>
		/// Rebuilt as a new list by RefreshExamRange, so anything that stored an earlier reference
		/// keeps the old list.
		/// </summary>
		private List<TopicInfo> ExamRange = new List<TopicInfo>();
		/// <summary>
		/// A set, so adding a topic that is already present leaves it unchanged.
		/// RefreshSelectedTopics replaces the whole set.
		/// </summary>
		private HashSet<TopicInfo> selectedTopics = new HashSet<TopicInfo>();
		//随机生成界面知识点条目列表
		private List<SubjectItem> sis = new List<SubjectItem>();
		//layertreeList
		private List<LayerTree> layerTreeLst = new List<LayerTree>();
		//随机生成界面题型条目列表
		private List<TypeItem> tis = new List<TypeItem>();
		//选择题目界面知识点条目列表
		private List<SelectSubjectItem> ssis = new List<SelectSubjectItem>();
		//选择题目界面题型条目列表
		private List<SelectTypeItem> stis = new List<SelectTypeItem>();
		

		/// <summary>
		/// Sets only the title, group and cache flag; widget wiring waits for Initialize.
		/// </summary>
		public SetExaminationView(string name) : base(name)
		{
			this.TitleName = "创建试卷";
			this.IsGroup = ViewGroup.Task;
			this.DontCache = true;
		}

		protected override void Initialize(GameObject go)
		{
			// Runs before any widget field below is touched.
			base.Initialize(go);
			//传入的taskinfo
			taskinfo = data.GetData<TaskInfo>();
			Debug.Log(data.GetData<TaskInfo>());
			// Switching tabs resets the other mode: its content is cleared, its panel hidden and
			// its labels zeroed. The shared layerTreeLst and ExamRange are emptied so knowledge
			// points picked in one mode do not carry over. The single and singleScore fields are
			// not reset here.
			NavTags.ForeachChange(item => {
				switch (item.index) {
				//随机生成
				case 0:
						// Tab 0 also clears the select-mode lists ssis, stis and selectedTopics;
						// tab 1 leaves those lists as they are.
						UnityUtility.ClearImmediate(SelectSubjectContent, 2);
						UnityUtility.ClearImmediate(SelectTypeContent, 2);
						SelectPanel.gameObject.SetActive(false);
						SelectTypeNum.text = "/"+0;
						layerTreeLst.Clear();
						sis.Clear();
						ssis.Clear();
						stis.Clear();
						selectedTopics.Clear();
						tis.Clear();
						ExamRange.Clear();
						RandomPanel.gameObject.SetActive(true);
					UnityUtility.FindChild<Text>(SelectSingle, "SelectedTopicNum").text = 0.ToString();
					UnityUtility.FindChild<Text>(SelectSingleScore, "Text").text = 0.ToString();
					SelectScoreText.text = 0.ToString();
					break;
				//选择题目
				case 1:
						UnityUtility.ClearImmediate(RandomTypeContent, 2);
						UnityUtility.ClearImmediate(RandomSubjectContent, 2);
						RandomPanel.gameObject.SetActive(false);
						RandomTypeNum.text = "/"+0;
						layerTreeLst.Clear();
						sis.Clear();
						tis.Clear();
						ExamRange.Clear();
						SelectPanel.gameObject.SetActive(true);
					break;
				}
			});

			//获取LayerTree所有内容
			SourceSqlDataMger.Instance.Get<LayerTree>((datas) => {
				Layer = datas;
				for (int i = 0; i < datas.Length; i++)
				{
					if(datas[i].loreLst != null)
					{
						datas[i].loreLst.Clear();
					}
					name0.Add(datas[i].name0);	

					if (dicLayer.ContainsKey(datas[i].id0))
					{
						dicLayer[datas[i].id0].Add(datas[i]);
					}
					else
					{
						dicLayer.Add(datas[i].id0, new List<LayerTree>());
						dicLayer[datas[i].id0].Add(datas[i]);
					}
				}
			});

			//获取所选课程相关内容(Layer)
			Layer layers = data.GetData<Layer>();

			if (layers != null)
			{
				foreach (Layer layer in layers.lst)
				{
					DataModel dm = new DataModel();
					dm.RemoveData(data.GetData<Layer>());
					dm.AddData(layer);
					dm.AddData(taskinfo);

					SubjectItem si = new SubjectItem(dm);
					si.Created(RandomSubjectContent, () => {
						si.Show();
					});
				}
			}

			//获取所选课程相关内容(TopicInfo)

			Controller.Call<Routes>().GetAssessInfos(infos => {
				topics = infos;
				Debug.Log(infos);

				//初始化ID0的字典
				foreach (LayerTree layer in Layer)
				{
					if (dicID0Topic.ContainsKey(layer.id0))
					{ }
					else
					{
						dicID0Topic.Add(layer.id0, new List<TopicInfo>());
					}
				}

				//将topicinfo与ID0对应存储
				foreach (TopicInfo topic in infos)
				{
					var v = Layer.Where(x => x.id3 == topic.LoreID);
					if (v.Count() > 0)
					{
						if (v.First() != null)
						{
							dicID0Topic[v.First().id0].Add(topic);
						}
					}
				}

				Debug.Log(dicID0Topic);

				foreach (TopicInfo info in infos)
				{
					var dddd = Layer.Where(x => x.id3 == info.LoreID);
					if (dddd.Count() > 0)
					{
						LayerTree temp = dddd.First();
						if (dicId1Topic.ContainsKey(temp.id1))
						{
							dicId1Topic[temp.id1].Add(info);
						}
						else
						{
							dicId1Topic.Add(temp.id1, new List<TopicInfo>());
							dicId1Topic[temp.id1].Add(info);
						}
					}
				}
				Debug.Log(dicId1Topic);
			});

			// The option index plus one is used as the topic TypeID everywhere in this view: index
			// 0 is TypeID 1 and index 1 is TypeID 2.
			Dropdown.OptionData optionData1 = new Dropdown.OptionData("单选");
			RandomType.options.Add(optionData1);
			Dropdown.OptionData optionData2 = new Dropdown.OptionData("多选");
			RandomType.options.Add(optionData2);
			RandomType.RefreshShownValue();
			// Refreshes the label and the "/N" limit for the chosen type. Example: ExamRange has 5
			// topics of TypeID 1 and 3 of TypeID 2, so choosing index 1 shows "/3".
			RandomType.onValueChanged.AddListener((index) => {
				switch (index)
				{
					case 0:
						RandomSingleText.text = "单选";
						RandomTypeNum.text = "/"+ SetTypeNum(index + 1);
						break;
					case 1:
						RandomSingleText.text = "多选";
						RandomTypeNum.text = "/"+ SetTypeNum(index + 1);
						break;
				}
			});
			Dropdown.OptionData optionData3 = new Dropdown.OptionData("单选");
			SelectType.options.Add(optionData3);
			Dropdown.OptionData optionData4 = new Dropdown.OptionData("多选");
			SelectType.options.Add(optionData4);
			SelectType.RefreshShownValue();
			SelectType.onValueChanged.AddListener((index) => {
				switch (index)
				{
					case 0:
						SelectSingleText.text = "单选";
						SelectTypeNum.text = "/" + SetTypeNum(index + 1);
						break;
					case 1:
						SelectSingleText.text = "多选";
						SelectTypeNum.text = "/" + SetTypeNum(index + 1);
						break;
				}
			});

			if (taskinfo.TaskID != 0)
			{

			}

			Dropdown.OptionData optionData5 = new Dropdown.OptionData("简单");
			Difficulty.options.Add(optionData5);
			Dropdown.OptionData optionData6 = new Dropdown.OptionData("普通");
			Difficulty.options.Add(optionData6);
			Dropdown.OptionData optionData7 = new Dropdown.OptionData("困难");
			Difficulty.options.Add(optionData7);
			// Both branches end in SetListeners, so the listeners are wired once per Initialize;
			// the edit case only adds a log line.
			if (data.GetData<TaskInfo>().StartTime != null)
			{
				Debug.LogError("要编辑的任务");

				SetListeners();
			}
			else
			{
				SetListeners();
			}
		}

		/// <summary>
		/// 检查数量是否超出题库范围
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private bool CheckAmount(string s)
		{
			Debug.Log(s);
			Debug.Log(RandomTypeNum.text);
			// Returns true when the count exceeds the bank, not when it is valid. The limit is
			// read back from the "/N" label, so "6" against "/5" gives true. An empty count gives
			// false; int.Parse throws on a non-numeric string.
			if (!string.IsNullOrEmpty(s) && int.Parse(s) > int.Parse(RandomTypeNum.text.Replace("/", string.Empty)))
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// 设置分数Text
		/// </summary>
		/// <param name="isRandom"></param>
		private void SetScoreText(bool isRandom)
		{
			float allScore = 0.0f;
			if (isRandom)
			{
				allScore = single * singleScore;
				foreach (TypeItem item in tis)
				{
					allScore += (item.Amount * item.Score);
				}
				RandomScoreText.text = allScore.ToString();
			}
			else
			{
				allScore = single * singleScore;
                foreach (SelectTypeItem item in stis)
                {
                    allScore += (item.Amount * item.Score);
                }
                SelectScoreText.text = allScore.ToString();
            }	
		}

		/// <summary>
		/// When the typed count is over the "/N" limit, a modal is shown and single and singleScore
		/// keep their old values. Otherwise both values are re-read from the random-mode inputs
		/// rather than from s.
		/// </summary>
		private void SingleChanged(string s,Text scoretext)
		{
			if (CheckAmount(s))
			{
				ModalUtility.NormalModal("超出题库数量，请重新进行选择！");
			}
			else
			{
				if (!string.IsNullOrEmpty(RandomSingle.text))
				{
					single = int.Parse(RandomSingle.text);
				}
				if (!string.IsNullOrEmpty(RandomSingleScore.text))
				{
					singleScore = float.Parse(RandomSingleScore.text);
				}
			}
		}

		/// <summary>
		/// In select mode, single is the number of hand-picked topics read from the count label,
		/// not a typed value, and no limit check is made.
		/// </summary>
		private void SingleScoreChanged(string s, Text singleScoreText, bool isRandom)
		{
			if (isRandom)
			{
				if (!string.IsNullOrEmpty(RandomSingle.text))
				{
					single = int.Parse(RandomSingle.text);
				}
				if (!string.IsNullOrEmpty(RandomSingleScore.text))
				{
					singleScore = float.Parse(RandomSingleScore.text);
				}
			}
			else
			{
				string temp = UnityUtility.FindChild<Text>(SelectSingle, "SelectedTopicNum").text;
				if (!string.IsNullOrEmpty(temp))
				{
					single = int.Parse(temp);
				}
				if (!string.IsNullOrEmpty(SelectSingleScore.text))
				{
					singleScore = float.Parse(SelectSingleScore.text);
				}
			}
				
		}

		/// <summary>
		/// 设置监听
		/// </summary>
		private void SetListeners()
		{

			//当随机生成界面单选个数更改，改变右下角Scoretext
			RandomSingle.onValueChanged.AddListener((s) =>
			{
				// Runs the limit check first, so an over-limit count leaves the displayed total
				// unchanged.
				SingleChanged(s, RandomScoreText);
				SetScoreText(true);
			});

			SelectSingle.onValueChanged.AddListener((s) =>
			{
				SingleScoreChanged(s, SelectScoreText, false);
				SetScoreText(false);
			});

			//当随机生成界面单选分数更改，改变右下角Scoretext
			RandomSingleScore.onValueChanged.AddListener(s => {
				SingleScoreChanged(s,RandomScoreText, true);
				SetScoreText(true);
			});

			SelectSingleScore.onValueChanged.AddListener(s => {
				SingleScoreChanged(s,SelectScoreText, false);
				SetScoreText(false);
			});

			// IsInteractable re-reads the inputs into the fields and rejects a zero product.
			// Because both values must then be non-empty, the parses below cannot meet an empty
			// string. Only the base type is packed here; added TypeItems are not put into lst.
			Next.onClick.AddListener(() => {
				if (IsInteractable()&&CheckAmountAvailable())
                {
					DataModel dataModel = new DataModel();
					ExTypeInfo exTypeInfo = new ExTypeInfo();
					exTypeInfo.TopicRound = ExamRange;
					// Both lists are passed by reference, so later changes to layerTreeLst show
					// through.
					exTypeInfo.ExamRound = layerTreeLst;
					exTypeInfo.type = RandomType.value + 1;
					exTypeInfo.Amount = int.Parse(RandomSingle.text);
					exTypeInfo.Score = float.Parse(RandomSingleScore.text);
					exTypeInfo.isRandom = true;
					dataModel.AddData(exTypeInfo);
					taskinfo.AssessInfos.Clear();
					dataModel.AddData(taskinfo);
					Controller.Call<Page>().ToSendExaminationView(this, dataModel);
				}
                else
                {
					ModalUtility.NormalModal("请填写正确试卷信息");
				}
			});

			RandomTypeAdd.onClick.AddListener(() => {
				// topics stays null until GetAssessInfos returns; no item is added before then.
				// The item gets a copy of topics but the live layerTreeLst.
				if (topics == null)
				{
					return;
				}
				// The item is given dicId1Topic and the live layerTreeLst. Its callBack refreshes
				// its counts against whatever ExamRange holds at that moment.
				TypeItem ti = new TypeItem(dicId1Topic, layerTreeLst, topics.ToList<TopicInfo>());

				tis.Add(ti);

				ti.Created(RandomTypeContent, () =>
				{
					ti.Show();
				});
				ti.callBack += (i) => {
					Debug.LogError(i);
					ti.RefreshItem(ExamRange);
				};

				ti.changeValue += () => {
					SetScoreText(true);
				};

				// Removes the item from tis before the total is recomputed, so its Amount × Score
				// drops out of the sum.
				ti.Delete += () => {
					float score = ti.Amount * ti.Score;
					tis.Remove(ti);
					SetScoreText(true);
				};
			});

			SelectTypeAdd.onClick.AddListener(() =>
			{
				// The item receives an empty dictionary and the ExamRange list current at
				// creation. A later RefreshExamRange gives the field a new list but does not
				// change this item's reference until RefreshItem is called on it.
				SelectTypeItem sti = new SelectTypeItem(new Dictionary<int, List<TopicInfo>>(),
														layerTreeLst,
														ExamRange,
														taskinfo);
				sti.ExamInfos = ExamRange;

				sti.Created(SelectTypeContent, sti.Show);

				sti.callBack += (i) => {
					sti.RefreshItem(layerTreeLst);
					SetScoreText(false);
				};

				sti.changeValue += () => {
					SetScoreText(false);
				};

				// The item's picks are removed from selectedTopics and the total is recomputed
				// once the last pick is processed. An item with no picks leaves the total as it
				// was.
				sti.Delete += () => {
					stis.Remove(sti);
					int i = 0;
					foreach (TopicInfo info in sti.SelectedInfos)
					{
						i++;
						selectedTopics.Remove(info);
						if (i == sti.SelectedInfos.Count)
						{
							SetScoreText(false);
						}
					}
				};

				stis.Add(sti);
			});

			SelectTopics.onClick.AddListener(() =>
			{
				int types = SelectType.value + 1;
				Debug.Log(layerTreeLst);
				Layer l = new Layer();

				l.lst = new List<Layer>();
				// Builds a two-level Layer tree: one node per chosen row's id1, with one child for
				// each distinct id2 under that id1 in the full row set. Example: chosen id1 3 and
				// rows (3,10), (3,10), (3,11) give children 10 and 11.
				foreach (LayerTree layerTree in layerTreeLst)
				{
					Layer layer = new Layer();
					layer.id = layerTree.id1;
					layer.name = layerTree.name1;
					foreach (LayerTree l2 in Layer)
					{
						if (l2.id1 == layer.id)
						{
							Layer ll = new Layer();
							ll.id = l2.id2;
							ll.name = l2.name2;
							if (!IsHaveLayer(layer, l2.id2))
							{
								layer.lst.Add(ll);
							}
						}
					}
					l.lst.Add(layer);
				}
				if (l.lst == null || l.lst.Count == 0)
				{
					ModalUtility.NormalModal("请选择课程！");
				}
				else
				{
					// Both branches open the same topic picker with the current picks. Topics it
					// returns are merged into the set, and the count label shows the new size.
					if (selectedTopics == null || selectedTopics.Count == 0)
					{
						ExTypeInfo exTypeInfo = new ExTypeInfo();
						exTypeInfo.type = SelectType.value + 1;
						SelectedInfos s = new SelectedInfos();
						s.selectedTopics = selectedTopics.ToList<TopicInfo>();
						var e = Controller.Call<Page>().ToExaminationSelectTopcis(this, DataModel.CreateDatas(l, taskinfo, exTypeInfo, s));
						e.getExamRange += (topics) =>
						{
							Debug.Log(topics);
							if (topics != null)
							{
								foreach (TopicInfo topic in topics)
								{
									if (selectedTopics.Contains(topic))
									{

									}
									else
									{
										selectedTopics.Add(topic);
									}
								}
							}
							UnityUtility.FindChild<Text>(SelectSingle, "SelectedTopicNum").text = (selectedTopics.Count).ToString();
						};
					}
					else
					{
						ExTypeInfo exTypeInfo = new ExTypeInfo();
						exTypeInfo.type = SelectType.value + 1;
						SelectedInfos s = new SelectedInfos();
						s.selectedTopics = selectedTopics.ToList<TopicInfo>();
						var e = Controller.Call<Page>().ToExaminationSelectTopcis(this, DataModel.CreateDatas(l, taskinfo, exTypeInfo, s));
						e.getExamRange += (topics) => 
						{
							Debug.Log(topics);
							if (topics != null)
							{
								foreach (TopicInfo topic in topics)
								{
									if (selectedTopics.Contains(topic))
									{

									}
									else
									{
										selectedTopics.Add(topic);
									}
								}
							}
							UnityUtility.FindChild<Text>(SelectSingle, "SelectedTopicNum").text = (selectedTopics.Count).ToString();
						};
					}		
				}
			});

			// The collapse view gets the id0 topic map and the current selection. If the selection
			// was empty, its returned list is adopted as layerTreeLst itself; otherwise only rows
			// not already contained are appended.
			RandomSubjectSelect.onClick.AddListener(() =>
			{
				ExTypeInfo exTypeInfo = new ExTypeInfo();
				exTypeInfo.dicTopic = dicID0Topic;
				exTypeInfo.SelectedID1 = layerTreeLst;
				var e = Controller.Call<Page>().ToExaminationCollapseView(this, DataModel.CreateDatas(taskinfo,exTypeInfo));
				e.callback += (layerTree) => {

					if(layerTreeLst == null || layerTreeLst.Count == 0)
					{
						layerTreeLst = layerTree;
					}else
					{
						foreach(LayerTree l in layerTree)
						{
							if (layerTreeLst.Contains(l))
							{
								Debug.Log("LorePointExist");
							}
							else
							{
								layerTreeLst.Add(l);
							}
						}
					}

					RefreshExamRange(layerTreeLst);

					RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
					SetTypeNumS(ExamRange);

					// One SubjectItem per returned row, skipped when an item already shows the
					// same name1, so two rows sharing name1 yield a single item.
					foreach (LayerTree layerTree1 in layerTree)
					{
						Layer layer = new Layer();
						layer.name = layerTree1.name1;
						layer.id = layerTree1.id1;
						if (sis.Where(x => x.itemName == layerTree1.name1).Count() > 0)
						{
							continue;
						}
						SubjectItem item = new SubjectItem(DataModel.CreateDatas(taskinfo, layer, layerTree1));
						item.Created(RandomSubjectContent, item.Show);
						// On delete, the row's lore points are cleared, the row and item are
						// removed and the range is rebuilt; the three delete branches differ only
						// in that clearing. On select, the chosen lore ids are appended to
						// loreLst, so the row then limits the range to those lore points. Example:
						// loreLst [7] keeps only topics with LoreID 7. Choosing none only
						// refreshes labels.
						item.callback += (l, selectLorePoints, isDelete) => {
							//相应层次的知识点条目删除之后考试范围的更改
							if (isDelete)
							{
								if (l.loreLst == null)
								{
									layerTreeLst.Remove(l);
									sis.Remove(item);
									Debug.LogError(layerTreeLst.Count);
									RefreshExamRange(layerTreeLst);
									RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
									SetTypeNumS(ExamRange);
								}
								else if (l.loreLst.Count == 0)
								{
									layerTreeLst.Remove(l);
									sis.Remove(item);
									Debug.LogError(layerTreeLst.Count);
									RefreshExamRange(layerTreeLst);
									RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
									SetTypeNumS(ExamRange);
								}
								else
								{
									l.loreLst.Clear();
									layerTreeLst.Remove(l);
									sis.Remove(item);
									Debug.LogError(layerTreeLst.Count);
									RefreshExamRange(layerTreeLst);
									RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
									SetTypeNumS(ExamRange);
								}
							}
							else
                            {
								if (selectLorePoints.Count == 0)
								{
									RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
									SetTypeNumS(ExamRange);
								}
                                else
                                {
									foreach (int selectLorePoint in  selectLorePoints)
									{
										l.loreLst.Add(selectLorePoint);
									}
									RefreshExamRange(layerTreeLst);
									RandomTypeNum.text = "/" + SetTypeNum(RandomType.value + 1);
									SetTypeNumS(ExamRange);
								}	
							}
							Debug.Log(l);
							
						};
						sis.Add(item);
					}
				};
				
			});

			// Same merge as the random tab, and the ExTypeInfo is also added to this view's own
			// data. After the range is rebuilt, RefreshSelectedTopics drops picks that fell
			// outside it.
			SelectSubjectSelect.onClick.AddListener(() =>
			{
				ExTypeInfo exTypeInfo = new ExTypeInfo();
				exTypeInfo.dicTopic = dicID0Topic;
				exTypeInfo.SelectedID1 = layerTreeLst;
				data.AddData(exTypeInfo);
				var e = Controller.Call<Page>().ToExaminationCollapseView(this, DataModel.CreateDatas(taskinfo,exTypeInfo));
				e.callback += (layerTree) => {
					if (layerTreeLst == null || layerTreeLst.Count == 0)
					{
						layerTreeLst = layerTree;
					}
					else
					{
						foreach (LayerTree l in layerTree)
						{
							if (layerTreeLst.Contains(l))
							{
								Debug.Log("LorePointExist");
							}
							else
							{
								layerTreeLst.Add(l);
							}
						}
					}
					RefreshExamRange(layerTreeLst);
					RefreshSelectedTopics(ExamRange);


					SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
					SetTypeNumS(ExamRange);

					foreach (LayerTree layerTree1 in layerTree)
					{
						Layer layer = new Layer();
						layer.name = layerTree1.name1;
						layer.id = layerTree1.id1;
						if (ssis.Where(x => x.itemName == layerTree1.name1).Count() > 0)
						{
							continue;
						}
						SelectSubjectItem ssi = new SelectSubjectItem(DataModel.CreateDatas(taskinfo, layer, layerTree1));
						ssi.Created(SelectSubjectContent, ssi.Show);
						// Mirrors the random-mode item callback, but also prunes selectedTopics
						// and refreshes the select-mode type items and the picked-topic count.
						ssi.callback += (l,selectLorePoints, isDelete) => {
							//相应层次的知识点条目删除之后考试范围的更改
							if (isDelete)
							{
								if (l.loreLst == null)
								{
									layerTreeLst.Remove(l);
									ssis.Remove(ssi);
									RefreshExamRange(layerTreeLst);
									RefreshSelectedTopics(ExamRange);
									SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
									SelectedTopicNum.text = selectedTopics.Count.ToString();
									SetSelectTypeNums(ExamRange);
								}
								else if (l.loreLst.Count == 0)
								{

									layerTreeLst.Remove(l);
									ssis.Remove(ssi);
									RefreshExamRange(layerTreeLst);
									RefreshSelectedTopics(ExamRange);
									SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
									SelectedTopicNum.text = selectedTopics.Count.ToString();
									SetSelectTypeNums(ExamRange);
								}
								else
								{
									l.loreLst.Clear();
									layerTreeLst.Remove(l);
									ssis.Remove(ssi);
									RefreshExamRange(layerTreeLst);
									RefreshSelectedTopics(ExamRange);
									SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
									SelectedTopicNum.text = selectedTopics.Count.ToString();
									SetSelectTypeNums(ExamRange);
								}
							}
                            else
                            {
								if (selectLorePoints.Count == 0)
								{
									SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
									SetSelectTypeNums(ExamRange);
								}
								else
								{
									foreach (int selectLorePoint in selectLorePoints)
									{
										l.loreLst.Add(selectLorePoint);
									}
									RefreshExamRange(layerTreeLst);
									RefreshSelectedTopics(ExamRange);
									SelectTypeNum.text = "/" + SetTypeNum(SelectType.value + 1);
									SetSelectTypeNums(ExamRange);
								}
							}
							Debug.Log(l);
							

						};
						ssis.Add(ssi);
					}
				};
				
			});

			// Requires a score input and a non-zero score on every added select item. The base
			// entry takes the picked topics, and each item contributes its own picks copied into a
			// new list.
			Create.onClick.AddListener(() => {
				if (string.IsNullOrEmpty(SelectSingleScore.text) || !SelectsInv(stis))
				{
					ModalUtility.NormalModal("请核对试卷信息！！！");
					return;
				}
				ExTypeInfo o = new ExTypeInfo();
				o.SelectedTopics = selectedTopics.ToList<TopicInfo>();
				o.TopicRound = selectedTopics.ToList<TopicInfo>();
				o.ExamRound = layerTreeLst;
				o.type = SelectType.value + 1;
				// int.Parse here throws if the label is empty; the score input is checked above.
				o.Amount = int.Parse(UnityUtility.FindChild<Text>(SelectSingle, "SelectedTopicNum").text);
				o.Score = float.Parse(SelectSingleScore.text);
				o.isRandom = false;
				o.lst = new List<ExTypeInfo>();
				foreach (SelectTypeItem sti in stis)
				{
					ExTypeInfo oo = new ExTypeInfo();
					oo.Amount = sti.Amount;
					oo.Score = sti.Score;
					oo.isRandom = false;
					oo.type = sti.value;
					oo.SelectedTopics = new List<TopicInfo>();
					foreach (TopicInfo info in sti.SelectedInfos)
					{
						oo.SelectedTopics.Add(info);
					}
					o.lst.Add(oo);
				}
				// Only the base type's picks are checked; a paper whose base type has none is
				// refused.
				if (o.SelectedTopics.Count == 0)
				{
					ModalUtility.NormalModal("请选择考试题目！！！");
				}
				else
				{
					taskinfo.AssessInfos.Clear();
					Controller.Call<Page>().ToSendExaminationView(this, DataModel.CreateDatas(o, taskinfo));
				}
			});

			// Also refuses a zero base score. Any added item with no picks aborts the preview part
			// way through the loop.
			Preview.onClick.AddListener(() =>
			{
				if (string.IsNullOrEmpty(SelectSingleScore.text) || float.Parse(SelectSingleScore.text) == 0 || !SelectsInv(stis))
				{
					ModalUtility.NormalModal("请核对试卷信息！！！");
					return;
				}
				TaskInfo t = new TaskInfo();
				// t refers to the same object as taskinfo, so the new TaskInfo above is discarded.
				t = taskinfo;
				ExTypeInfo e = new ExTypeInfo();
				e.type = SelectType.value + 1;
				e.isRandom = false;
				e.SelectedTopics = selectedTopics.ToList<TopicInfo>();
				// Uses the shared singleScore field, which holds the value last written by either
				// mode's handlers.
				e.Score = singleScore;
				e.lst = new List<ExTypeInfo>();
				foreach (SelectTypeItem item in stis)
				{
					ExTypeInfo ee = new ExTypeInfo();
					ee.type = item.value;
					ee.Amount = item.Amount;
					ee.Score = item.Score;
					ee.SelectedTopics = item.SelectedInfos.ToList<TopicInfo>();
					e.lst.Add(ee);
					if (ee.SelectedTopics.Count == 0)
					{
						ModalUtility.NormalModal("请核对试卷信息！！！");
						return;
					}
				}
				Controller.Call<Page>().ToExaminationPreview(this, DataModel.CreateDatas(t, e));
			});

			// Assigning a new AssessInfos list through t replaces the list on taskinfo itself.
			// Amount and Score come from the fields as last set by the input handlers; they are
			// not re-read here, unlike on the Next path.
			RandomCreate.onClick.AddListener(() => {
				TaskInfo t = new TaskInfo();
				t = taskinfo;
				t.AssessInfos = new List<TopicInfo>();

				ExTypeInfo e = new ExTypeInfo();
				e.TopicRound = ExamRange;
				e.ExamRound = layerTreeLst;
				e.type = RandomType.value + 1;
				e.Amount = single;
				e.Score = singleScore;
				e.isRandom = true;
				e.lst = new List<ExTypeInfo>();
				// Every TypeItem is packed with the same ExamRange and layerTreeLst references as
				// the base entry.
				foreach (TypeItem typeItem in tis)
				{
					ExTypeInfo ee = new ExTypeInfo();
					ee.TopicRound = ExamRange;
					ee.ExamRound = layerTreeLst;
					ee.type = typeItem.value;
					ee.Amount = typeItem.Amount;
					ee.Score = typeItem.Score;
					ee.isRandom = true;
					e.lst.Add(ee);
				}
				if (!CheckAmountAvailable())
				{
					ModalUtility.NormalModal("请检查试卷信息");
				}
				else
				{
					Debug.Log(e);
					Controller.Call<Page>().ToExaminationPreview(this, DataModel.CreateDatas(taskinfo, e));
				}
			});
		}

		/// <summary>
		/// Moves the selectedTopics still in infos into a new set and returns a list snapshot.
		/// Anything still holding the old set keeps it.
		/// </summary>
		private List<TopicInfo> RefreshSelectedTopics(List<TopicInfo> infos)
        {
			HashSet<TopicInfo> temp = new HashSet<TopicInfo>();
			foreach (TopicInfo info in selectedTopics)
			{
				// Matching is by AssessID, so a pick is kept when any topic in infos has the same
				// id, even a different object.
				if (infos.Exists(x => x.AssessID == info.AssessID))
					temp.Add(info);
			}
			selectedTopics = temp;
			return selectedTopics.ToList<TopicInfo>();		
		}

		private bool CheckAmountAvailable()
		{
			// Reads the InputField's child Text (what is displayed), not its text property. Every
			// added type item must stay within its own "/N" label and have a score above zero. An
			// empty count is rejected; an empty label throws.
			if (string.IsNullOrEmpty(UnityUtility.FindChild<Text>(RandomSingle, "Text").text) || int.Parse(UnityUtility.FindChild<Text>(RandomSingle, "Text").text) > int.Parse(RandomTypeNum.text.Replace("/", string.Empty)))
			{
				return false;
			}
			// Example: an item labelled "/4" with Amount 5 fails, and so does any item whose score
			// is zero or negative.
			foreach (TypeItem ti in tis)
			{
				if (ti.Amount > int.Parse(ti.typeNum.text.Replace("/", string.Empty)) || ti.Score <= 0.0f)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Linear scan of the children's ids, used to keep each id2 once under its id1 node.
		/// </summary>
		private bool IsHaveLayer(Layer layer, int id)
		{
			foreach (Layer l in layer.lst)
			{
				if (l.id == id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts ExamRange topics whose TypeID equals value, which callers pass as dropdown index
		/// + 1. An empty range gives 0.
		/// </summary>
		private int SetTypeNum(int value)
		{
			var typeNum = ExamRange.Where(x => x.TypeID == value);

			return typeNum.Count();
		}

        /// <summary>
        /// Pushes the given range to every random-mode type item so each refreshes its own count.
        /// </summary>
        private void SetTypeNumS(List<TopicInfo> examRange)
		{
            foreach (TypeItem ti in tis)
			{
				ti.RefreshItem(examRange);
			}
		}

		private void SetSelectTypeNums(List<TopicInfo> examRange)
        {
			foreach (SelectTypeItem ti in stis)
			{
				ti.RefreshItem(examRange);
			}
		}

        /// <summary>
        /// Writes single and singleScore as a side effect, using 0 for empty inputs. Example: 10 ×
        /// 0 gives 0, so it returns false. Otherwise it fails only when the count is over the "/N"
        /// limit.
        /// </summary>
        private bool IsInteractable()
        {
			if (string.IsNullOrEmpty(RandomSingle.text))
			{
				single = 0;
			}
			else
			{
				single = int.Parse(RandomSingle.text);
			}

			if (string.IsNullOrEmpty(RandomSingleScore.text))
			{
				singleScore = 0.0f;
			}
			else
			{
				singleScore = float.Parse(RandomSingleScore.text);
			}

            if (single * singleScore == 0 || CheckAmount(RandomSingle.text))
			{
				return false;
			}
			else return true;
		}

		/// <summary>
		/// For each row whose id1 has topics: with no lore points, every topic of that id1 is
		/// added; otherwise every topic whose LoreID is in loreLst. Duplicate rows or repeated lore
		/// ids add the same topics again. Rows whose id1 has no topics add nothing.
		/// </summary>
		private List<TopicInfo> RefreshExamRange(List<LayerTree> _layertree)
        {
			ExamRange = new List<TopicInfo>();
			foreach (LayerTree tree in _layertree)
			{
				if (dicId1Topic.ContainsKey(tree.id1))
				{
					if (tree.loreLst == null || tree.loreLst.Count == 0)
					{
						foreach (TopicInfo topicInfo in dicId1Topic[tree.id1])
						{
							ExamRange.Add(topicInfo);
						}
						id1Lst.Add(tree.id1);
					}
					else
					{
						foreach(int lore in tree.loreLst)
                        {
							var exc = topics.Where(x => x.LoreID == lore);
							ExamRange.AddRange(exc.ToList<TopicInfo>());
						}		
					}
				}
				else
				{
					id1Lst.Add(tree.id1);
				}
			}
			return ExamRange;
		}

		/// <summary>
		/// Returns true when every item's score is non-zero, so negative scores pass; an empty list
		/// gives true.
		/// </summary>
		private bool SelectsInv(List<SelectTypeItem> lst)
		{
			foreach (SelectTypeItem item in lst)
			{
				if (item.Score == 0.0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
