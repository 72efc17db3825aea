/*
 * Sends an existing task to students picked from the teacher's classes. Initialize shows the
 * task's name, content, course and times read-only, then LoadNormalData fetches the teacher's
 * classes and InitClassUser builds one collapsible entry per class. Selecting a class rebuilds the
 * right panel with its students. Each student's check state is kept in remCheck under a
 * "classID_userID" key, so choices survive switching between classes. Send passes the task ID and
 * every checked key to AddUserTask.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class SendTask : ScrollView, IAutomationField
    {
        [ViewField]
        Button Send;
        [ViewField]
        RabbitScrollRect LeftPanel;
        [ViewField]
        RabbitScrollRect RightPanel;

        [ViewField]
        RectTransform Collapse;

        [ViewField]
        Button startTime;
        [ViewField]
        Button endTime;
        [ViewField]
        Toggle noTime;

        [ViewField]
        Toggle TotalCheck;

        [ViewField]
        InputField TaskName;
        [ViewField]
        InputField TaskContent;
        [ViewField]
        InputField courseName;
        /// <summary>
        /// collItem1 is the hidden template that each class entry is cloned from.
        /// </summary>
        Collapse collItem1, collItem2;

        /// <summary>
        /// Hidden template that each student checkbox is cloned from.
        /// </summary>
        RectTransform checkItem;
        TaskInfo taskInfo;
        /// <summary>
        /// Checked state for each student, keyed "classID_userID", kept for the life of the view
        /// rather than per panel rebuild.
        /// </summary>
        Dictionary<string, bool> remCheck;

        public SendTask(string name)
            : base(name)
        {
            TitleName = "任务下发";
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            taskInfo = data.GetData<TaskInfo>();

            collItem1 = Collapse.FindChild<Collapse>("Item");
            collItem1.gameObject.SetActive(false);
            checkItem = RightPanel.content.FindChild<RectTransform>("CheckBox");
            checkItem.gameObject.SetActive(false);

            // Only locks or unlocks the time buttons; the stored task times are not changed.
            noTime.onValueChanged.AddListener((state) =>
            {
                startTime.interactable = !state;
                endTime.interactable = !state;
            });

            TotalCheck.onValueChanged.AddListener((state) =>
            {
                foreach (RectTransform node in RightPanel.content)
                {
                    node.GetComponent<Toggle>().isOn = state;
                }
            });

            Send.onClick.AddListener(() =>
            {
                // Disabled during the request and enabled again only on failure.
                Send.interactable = false;
                Controller.Call<Routes>().AddUserTask(taskInfo.TaskID, GetChecks(), (state) =>
                {
                    if (state)
                    {
                        MainView view = Controller.Call<Page>().BackToMainView(this);
                        // After returning to the main view, the task panel is switched to its
                        // first tab.
                        onBacked += (a) =>
                        {
                            TaskPanel taskPanel = view.GetCurrentPanel() as TaskPanel;
                            taskPanel.SetNav(0);
                        };
                    }
                    else
                    {
                        Send.interactable = true;
                        ModalUtility.NormalModal("任务发送失败...");
                    }
                });
            });

            // The task is only being sent, so its details cannot be edited.
            courseName.interactable = noTime.interactable = TaskContent.interactable = TaskName.interactable = false;
            TaskName.readOnly = TaskContent.readOnly = true;
            TaskName.text = taskInfo.TaskName;
            TaskContent.text = taskInfo.TaskContent;
            courseName.text = taskInfo.CourseName;

            // Tasks without a time limit report this text; switching noTime on also locks the time
            // buttons through its listener.
            if (taskInfo.GetStartTime() == "不限时间")
            {
                noTime.isOn = true;
            }
            else
            {
                startTime.FindChild<Text>(string.Empty).text = taskInfo.StartTime;
                endTime.FindChild<Text>(string.Empty).text = taskInfo.EndTime;
                startTime.interactable = false;
                endTime.interactable = false;
            }

            LoadNormalData();
        }

        /// <summary>
        /// Collects the key of every checked student; these "classID_userID" strings are what
        /// AddUserTask receives.
        /// </summary>
        List<string> GetChecks()
        {
            List<string> IDs = new List<string>();
            foreach (var item in remCheck)
            {
                if (item.Value)
                {
                    IDs.Add(item.Key);

                }
            }
            return IDs;
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Reset before the class list loads, so no earlier checks carry over.
            remCheck = new Dictionary<string, bool>();
            int teacherID = UserMger.Ins.User.ID;
            Controller.Call<Routes>().GetClassUserInfoByTeacher(teacherID, (layer) => { InitClassUser(layer); });
        }

        /// <summary>
        /// Adds one collapsible entry per class; switching a class's toggle on or off rebuilds the
        /// right panel with that class's students, and the first class is switched on at the end.
        /// </summary>
        void InitClassUser(Layer layer)
        {
            int index = 0;
            foreach (var item in layer.lst)
            {
                Collapse coll = Collapse.AddChild<Collapse>(collItem1.gameObject);
                Toggle toggle = coll.FindChild<Toggle>("toggle");

                coll.gameObject.SetActive(true);
                coll.FindChild<Text>("toggle/Text").text = item.name;

                toggle.onValueChanged.AddListener((state) =>
                {
                    // Shows whether the class is selected by making the toggle's normal color
                    // fully opaque or fully transparent.
                    var colors = toggle.colors;
                    var c = toggle.colors.normalColor;
                    c.a = state ? 1 : 0;
                    colors.normalColor = c;
                    toggle.colors = colors;
                    // The panel holds only one class's students at a time; clearing it first keeps
                    // the master toggle below from touching old nodes.
                    RightPanel.content.ClearImmediate(false);
                    TotalCheck.isOn = false;
                    bool allCheck = true;
                    foreach (var item2 in item.lst)
                    {
                        // Example: class 3 and user 17 give the key "3_17".
                        string key = item.id + "_" + item2.id;
                        GameObject node = RightPanel.content.AddChild(checkItem.gameObject);
                        node.gameObject.SetActive(true);
                        node.name = key;
                        node.FindChild<Text>("Label").text = item2.name;

                        if (remCheck.ContainsKey(key))
                        {
                            // The saved state is restored before the listener is attached, so
                            // restoring does not write back to remCheck or change Send.
                            node.GetComponent<Toggle>().isOn = remCheck[key];
                            if (remCheck[key] == false)
                            {
                                allCheck = false;
                            }
                        }
                        else
                        {
                            // A student seen for the first time starts unchecked.
                            remCheck.Add(key, false);
                            allCheck = false;
                        }

                        node.GetComponent<Toggle>().onValueChanged.AddListener((checkState) =>
                        {
                            remCheck[key] = checkState;
                            // Send is enabled only while at least one student in any class is
                            // checked.
                            Send.interactable = GetChecks().Count > 0;
                        });
                    }
                    // An empty class leaves allCheck true, so the master toggle is switched on.
                    if (allCheck)
                    {
                        TotalCheck.isOn = true;
                    }
                });

                // Switching the first class on runs its listener and fills the right panel right
                // away.
                if (index == 0)
                {
                    toggle.Select();
                    toggle.isOn = true;
                }
                index++;
            }
        }
    }
}
