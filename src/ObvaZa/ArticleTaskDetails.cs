/*
 * Shows one task's details and a ranking tab in a scroll view, picking its data requests by
 * whether the signed-in user is a teacher or a student. Initialize reads the TaskInfo from the
 * view's data and wires the tab strip: tab 0 runs LoadNormalData, which fetches the task details
 * and hands them to InitUI. Tab 1 loads the task's knowledge points into lores, then starts four
 * separate requests that fill the rank, accuracy and study-time widgets. InitUI builds one toggle
 * per article. Choosing one stores curArticle and opens the article web page, or, for some student
 * tasks, a QR scan that ScanCallBack checks against curArticle before opening the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
namespace ObvaZa
{
	public class ArticleTaskDetails : ScrollView,IAutomationField
	{
		#region Fields
		[ViewField] Text Course;
		[ViewField] Text Teacher;
		[ViewField] Text Task;
		[ViewField] Text StartTime;
		[ViewField] Text EndTime;
		[ViewField] Text Percentage;

        [ViewField] Text UserName;
        [ViewField] Text RankNum;
        [ViewField] Text Score;
        [ViewField] Text Rate;

        [ViewField] Text Time;
        [ViewField] Text TaskName;

        [ViewField] RectTransform ClassLabel;
        [ViewField] RectTransform TaskInfoContent;
        [ViewField] RectTransform Bottom;
        [ViewField] RectTransform LoreItem;
        [ViewField] RectTransform LoresItemContent;

        [ViewField] RectTransform Details;
        [ViewField] RectTransform Ranking;
        [ViewField] RectTransform Tables;
        [ViewField] RectTransform LikePanel;
        [ViewField] Button TaskInfo;
        [ViewField] Button Scan;

        [ViewField]
        Image PercentageIco;
        [ViewField]
        NavTags NavTags;

        /// <summary>
        /// Read once in Initialize, and used by every request as the source of TaskID and by the
        /// toggles for TaskType and timing checks.
        /// </summary>
        TaskInfo task;
        /// <summary>
        /// Set by an article toggle before a page or scan opens, so ScanCallBack can compare the
        /// scanned id against the article the user chose.
        /// </summary>
        ArticleInfo curArticle;
        /// <summary>
        /// Filled by RankingPanel before SetLoreavgcRate and SetLoreStudyTime run, since both loop
        /// over it and divide by its length.
        /// </summary>
        ArticleTaskInfo[] lores;
        /// <summary>
        /// Stays null until InitUI first runs, so later reloads rebuild the text from the original
        /// label instead of stacking content.
        /// </summary>
        string taskContentPrefix;
		#endregion

		public ArticleTaskDetails(string name):base(name)
		{
			TitleName = "任务详情";
			DontCache = true;
		}

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            task = data.GetData<TaskInfo>();
            // Tab 1 clears Tables before reloading, because both knowledge-point charts are added
            // under Tables on every visit and would otherwise pile up.
            NavTags.ForeachChange((item)=> {
                if (item.index == 0) {
                    Details.gameObject.SetActive(true);
                    Ranking.gameObject.SetActive(false);
                    DetailsPanel();
                } else if (item.index == 1) {
                    Details.gameObject.SetActive(false);
                    Ranking.gameObject.SetActive(true);
                    Tables.ClearImmediate(true);
                    RankingPanel();
                }
            }, true);

            // Teachers get no tabs, so only the details panel is used, and aik's rect takes
            // LikePanel's offset and size.
            if(UserMger.Ins.User.IdentityType == IdentityType.Teacher) {
                NavTags.gameObject.SetActive(false);
                RectTransform rectLike = aik.transform.GetComponent<RectTransform>();
                Controller.Call<SSController>().SetOffset(rectLike, LikePanel);
                Controller.Call<SSController>().SetSizeDelta(rectLike, LikePanel);
            }
        }

        private void DetailsPanel() {
            LoadNormalData();
        }

        private void RankingPanel() {
            // lores is assigned before the four calls because two of them read it. Each call then
            // makes its own request, so their results can arrive in any order.
            Controller.Call<Routes>().GetTaskLore(task.TaskID, (lores) => {
                this.lores = lores;
                SetLoreavgcRate();
                GettTaskRank();
                SetRateUI();
                SetLoreStudyTime();
            });

        }

        void StartScan(Button arg0)
        {
            // Opens the scanner with this view as the page to return to, and routes the scanned
            // text to ScanCallBack.
            QRView view=Controller.Call<Page>().ShowScan(this);
            view.callback+=ScanCallBack;
        }

        void ScanCallBack(string value)
        {
            Debug.Log("AritcleTaskDetails.ScanCallBack:"+value);
            // Only codes whose text holds the configured server URL or a fixed host are checked
            // further. A matching code without the article path does nothing.
            if(value.Contains(Config.config.ServerUrl)||value.Contains("http://www.learning-cloud.example/"))//内网还是外网
            {
                if(value.Contains("/platform/lorelib/article/"))//包含知识点二维码连接
                {
                    // The id is the text after the last "/article/". For example,
                    // ".../article/123" gives "123", which parses to 123, while text that does not
                    // parse stays 0.
                    string[] sp=value.Split(new string[]{"/article/"},StringSplitOptions.RemoveEmptyEntries);
                    string fs=sp[sp.Length-1];
                     int agoId=0;
                     int.TryParse(fs,out agoId);
                    Debug.LogError(agoId+":"+curArticle.AgoArtID);
                    if(agoId==curArticle.AgoArtID)//当前知识点
                    {
                        // The page URL is rebuilt from the config and the stored task and article,
                        // not from the scanned text.
                        string url=string.Format("{0}platform/lorelib/article/{1}/{2}/{3}/{4}",Config.config.ServerUrl,
                    task.TaskID,curArticle.LoreID,curArticle.Dir,curArticle.ArtID);
                        NormalData normalData=new NormalData();
                        normalData.url=url;
                        Controller.Call<Page>().ToShowWebView(this,DataModel.CreateDatas(normalData,task,curArticle));
                   }else{
                       ModalUtility.NormalModal("不是对应任务二维码");
                   }
                }
            }else{
                ModalUtility.NormalModal("无法识别的二维码");
            }
        }

        void LookTask(Button arg0)
        {
            // Only teachers are sent on, and the view's own data passes through unchanged.
            if(UserMger.Ins.User.IdentityType==IdentityType.Teacher)
            {
                Controller.Call<Page>().ToTeacherTaskView(this,data);
            }
        }

		public override void LoadNormalData()
		{
			base.LoadNormalData();
			// Both branches expect the same result type and end in InitUI. Any other identity type
			// loads nothing.
			if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
			{
				Controller.Call<Routes>().GetTeacherTaskDetails(task.TaskID,(TeacherTaskDetailsInfo datas)=>
				{
					InitUI(datas);
				});
			}
			else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
			{
				Controller.Call<Routes>().StuTaskData(task.TaskID,(TeacherTaskDetailsInfo datas)=>
				{
					InitUI(datas);
				});
			}
		}

		void InitUI(TeacherTaskDetailsInfo datas)
		{
			TaskName.text = "任务名称 : " + datas.data.TaskName;
			Task.text = datas.data.TaskName;
			StartTime.text = datas.data.GetStartTime();
			// An empty end time is shown as a fixed "no limit" label instead of a blank.
			if (string.IsNullOrEmpty(datas.data.GetEndTime()))
			{
				EndTime.text = "不限时间";
			}
			else
			{
				EndTime.text = datas.data.GetEndTime();
			}
			
			Course.text = datas.data.TaskTypeName;
            // Appends to the text the label held before the first load.
            Text taskContentText = TaskInfoContent.FindChild<Text>(string.Empty);
            if (taskContentPrefix == null) taskContentPrefix = taskContentText.text;
            taskContentText.text = taskContentPrefix + datas.data.TaskContent;
			if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
			{
				Percentage.text = datas.taskfinishcrate;
				// The rate arrives as text ending in a percent sign. For example, "75%" loses its
				// last character to become "75", which parses to 75 and gives a fill of 0.75. Text
				// that does not parse leaves a fill of 0.
				string percent = datas.taskfinishcrate.Remove(datas.taskfinishcrate.Length - 1);
				int num = 0;
				Int32.TryParse(percent, out num);
				PercentageIco.fillAmount = num*0.01f;
			}
			else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
			{
				// A student's progress is the number of their own records in the user data,
				// divided by the sum of Total over the content counts. For example, 3 records
				// against totals of 4 and 6 gives 0.3, shown as 30.0%.
				Controller.Call<Routes>().GetContentCount(task.TaskID,(ContentCountInfo[] count)=> {
					Controller.Call<Routes>().GetTempUserData(task.TaskID,0,(userdata)=> {
						int tatal = 0;
						foreach (ContentCountInfo item in count)
						{
							tatal += item.Total;
						}
						var aa = userdata.Where((x) =>
						{
							return x.Uid == UserMger.Ins.User.ID;
						});
						float temp = (float)aa.Count() / (float)tatal;
						// The callback scales both the fill and the text by the value it receives,
						// so the bar and the percentage move together.
						RabbitUtility.PlayLerp((float value) =>
						{
							PercentageIco.fillAmount = temp * value;
							Percentage.text = (temp * 100f * value).ToString("f1") + "%";
						}, null, 9);
					});
				});
			}
			// Each class name is followed by a comma, including the last one.
			string label = "班级信息 : ";
			foreach (ClassInfo item in datas.@class)
			{
				label += item.ClassName + ",";
			}
			ClassLabel.FindChild<Text>(string.Empty).text = label;
			// Old article rows are removed first, so a reload shows only the current articles.
			// LoreItem serves as the template that is copied for each row.
			LoresItemContent.ClearImmediate(false);
			for (int i = 0; i < datas.article.Length; i++)
			{
                // article is declared inside the loop, so each toggle's listener keeps its own
                // article, not the last one.
                ArticleInfo article = datas.article[i];
                GameObject obj = LoresItemContent.AddChild(LoreItem.gameObject);
				obj.SetActive(true);
				obj.FindFree<Text>("ArticleName").text = article.Title;
				obj.FindFree<Toggle>("toggle").onValueChanged.AddListener((state)=> {
					curArticle = article;
					// These three task types stop here with a modal for every user, before any
					// identity checks.
					if (task.TaskType == 5 || task.TaskType == 7 || task.TaskType == 8)
					{
						ModalUtility.NormalModal("本任务类型暂时不支持手机端预览和作答，请在电脑端作答");
						return;
					}
                    if (UserMger.Ins.User.IdentityType == IdentityType.Student) {
                        // A student is held back only when the task has a time window that has not
                        // started yet.
                        if (task.IsHaveTime() && !task.IsStart())
                        {
                            ModalUtility.NormalModal("任务作答时间未到，请耐心等待！");
                            return;
                        }
                        // For students, type 4 tasks open the scanner instead of the page. The
                        // page then opens only after ScanCallBack matches the scan to curArticle.
                        if (task.TaskType==4)
                        {
                            QRView view=Controller.Call<Page>().ShowScan(this);
                            view.callback+=ScanCallBack;
                            return;
                        }     
                    }
                    string url=string.Format("{0}platform/lorelib/article/{1}/{2}/{3}/{4}",
                       Config.config.ServerUrl,task.TaskID,curArticle.LoreID,curArticle.Dir,article.ArtID);
                       Debug.LogError("url:"+url);
                    
                    NormalData normalData=new NormalData();
                    normalData.url=url;
                    Controller.Call<Page>().ToShowWebView(this,DataModel.CreateDatas(normalData,task,curArticle));
                    return;
                   
				});
			}
		}

        /// <summary>
        /// 获取人员任务排名
        /// </summary>
        void GettTaskRank(){
             Controller.Call<Routes>().GetTaskStudentRank(task.TaskID,0,0,(datas)=>{
                 // Finds the current user's own row, which feeds the summary text and the rank
                 // lookup below.
                 TaskStuInfo stuInfo = datas.Where((x) =>
                {
                    return x.Uid == UserMger.Ins.User.ID;
                }).First();

                 // The list is sorted by score, lowest first, and among equal scores by use time,
                 // longest first, so the best result comes last. Rank is the length minus the
                 // index: with scores 70, 80 and 90, the 90 sits at index 2 and gets 3 − 2 = 1.
                 TaskStuInfo[] info= datas.OrderBy((x)=>{
                     return x.Score;
                 }).ThenByDescending((x)=>{
                     return x.UseTime;
                 }).ToArray();

                int num=info.Length-info.ToList().IndexOf(stuInfo);

                 UserName.text="姓名："+stuInfo.RealName;
                 RankNum.text="第 <size=120>"+num+"</size> 名";
                 Score.text=stuInfo.Score.ToString("f2")+"/"+100;
                 Time.text=RabbitUtility.FormatTime(stuInfo.UseTime,"HH:mm:ss");
                  Ranking.ClearImmediate(2,true);

                Table table=new Table("RankTable");
                table.style=TableStyle.striped;
               // Rows are created in ascending order and each is moved to first place in its
               // parent. The best row therefore ends up on top, and the numbers count down from
               // the full count to 1.
               table.Created(aik.content.GetChild(1),()=>{
                   table.Show();
                   RectTransform headTr=table.CreateHtr();
                   
                   int cout=datas.Length;
                  foreach (var item in info)
                  {
                    RectTransform btr=  table.CreateBtr();
                     btr.GetChild(0).FindChild<Text>(string.Empty).text=cout+"";
                     btr.GetChild(1).FindChild<Text>(string.Empty).text=  item.RealName;   
                     btr.GetChild(2).FindChild<Text>(string.Empty).text=  item.ClassName;   
                     btr.GetChild(3).FindChild<Text>(string.Empty).text=  item.Score.ToString("f2")+"分";   
                     btr.GetChild(4).FindChild<Text>(string.Empty).text=  RabbitUtility.FormatTime(item.UseTime,"HH:mm:ss");   
                     btr.SetAsFirstSibling();
                     cout--;
                  }
               });
            });
        }

        /// <summary>
        /// 获取知识点资料平均用时
        /// </summary>
        void SetLoreStudyTime(){
            List<SliderItemInfo> sis=new List<SliderItemInfo>();
            Controller.Call<Routes>().GetTempUserData(task.TaskID,0,(infos)=>{
                float usetimes=0;
                var aa = infos.Where((x) =>
                {
                    return x.Uid == UserMger.Ins.User.ID;
                });
                // Per knowledge point, the user's record times are summed, skipping records whose
                // Kind is "rabbit-assess". The average is the total over all points divided by the
                // number of points. For example, 60 and 0 seconds across 2 points give an average
                // of 30.
                if(aa!=null){
                    foreach (var item in lores)
                    {
                      SliderItemInfo info=new SliderItemInfo();
                      var start = aa.Where((x) =>
                        {
                            return x.LoreID == item.LorePointID;
                        });
                        
                      foreach (var itm in start)
                      {
                          if(itm.Kind!="rabbit-assess")
                          {
                            info.value += itm.UseTime;
                            usetimes += itm.UseTime;
                          }
                      }
                      info.name = item.Name;
                      sis.Add(info);
                    }
                }else{
                    foreach (var item in lores)
                    {
                        SliderItemInfo info=new SliderItemInfo();
                        info.value=0;
                        info.name = item.Name;
                        sis.Add(info);
                    }
                }
                
                 // The rounded-down total time is passed as the integer argument, while the other
                 // charts pass 100.
                 VerticalTableItem table = new VerticalTableItem(this,"知识点学习时间", "平均用时", "知识点用时", usetimes/lores.Length , sis,
                            VerticalTableType.TimeTalbe,(int)usetimes,aik); 
                      table.Created(Tables,table.Show);  
            });
        }

        /// <summary>
        /// 获取正确率
        /// </summary>
        void SetRateUI(){
             Controller.Call<Routes>().GetUserAvgCrate(task.TaskID,UserMger.Ins.User.ID,0,(datas)=>{
                // Missing data, an empty result, or no row for this user all show 0%.
                if(datas!=null&&datas.Length>0){
                    var data= datas.Where((x) =>
                    {
                        return x.UID == UserMger.Ins.User.ID;
                    }).FirstOrDefault();
                    if(data!=null){
                        // The percentage is correct answers over assessed answers. For example, 8
                        // out of 10 gives 80.0%.
                        float curRate = (float)data.CRNUM / (float)data.ASSNUM * 100;
                        Rate.text=curRate.ToString("f1")+"%";
                    }else{
                       Rate.text="0%";
                    }
                    
                }else{
                     Rate.text="0%";
                }
            });
        }

        /// <summary>
        /// Builds the per-knowledge-point accuracy chart. Each point's value is CRNUM over ASSNUM
        /// for its first matching row, or 0 without one, and the average is the sum over the number
        /// of points. For example, 3/4 and no data give 0.75 and 0, averaging 0.375.
        /// </summary>
        void SetLoreavgcRate(){
             Controller.Call<Routes>().GetLoreAvgCrate(task.TaskID,0,UserMger.Ins.User.ID,(datas)=>{
                List<SliderItemInfo> sis=new List<SliderItemInfo>();
                float rates=0;
                   foreach (var item in lores)
                    {
                      SliderItemInfo info=new SliderItemInfo();

                       var start = datas.Where((x) =>
                        {
                            return x.LOREID == item.LorePointID;
                        });
                    
                          if(start!=null&&start.Count()>0)
                          {
                              var data= start.First();
                              info.value = (float)data.CRNUM / (float)data.ASSNUM;
                          }else{
                              info.value = 0;
                          }
                        
                      info.name = item.Name;
                      rates+=info.value;
                      sis.Add(info);
                    }
                       VerticalTableItem table = new VerticalTableItem(this,"知识点正确率", "平均正确率", "知识点正确率",rates/lores.Length , sis,
                            VerticalTableType.Test,100,aik); 
                        table.Created(Tables,table.Show); 
            });
        }
	}
}
