using System;
using Xunit;

namespace Tests
{
    /// <summary>The date picker of the Task tab's time filter (DatePickerModal; the time picker is in ExamTeacherTests).</summary>
    public class PickerTests
    {
        /// <summary>The picker opens at today (no input line turns its wheels): a filter that ends on the day it starts is questioned.</summary>
        [Fact]
        public void TheTaskFilterTakesItsDatesFromThePickerAndQuestionsAnEndOnTheStartDay()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                const string Panel = "UI/Views/MainView/ViewPanel/TaskPanel/";
                string dump = app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click " + Panel + "StartTime", "wait 1",
                    "click DatePickerModal/DatePicker/OK", "wait 1", "click " + Panel + "EndTime", "wait 1", "click DatePickerModal/DatePicker/OK", "wait 1", "dump");
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                Assert.Contains("StartTime  text=\"" + today + "\"", dump);
                Assert.Contains("EndTime  text=\"" + today + "\"", dump);
                Assert.Contains("请核对时间条件信息!", dump);
            }
        }
    }
}
