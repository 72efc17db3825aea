using System;
using Xunit;

namespace Tests
{
    /// <summary>The date picker of the Task tab's time filter (DatePickerModal; the time picker is in ExamTeacherTests).</summary>
    public class PickerTests
    {
        /// <summary>The wheels turn the picker (option 0 of Year is the year before): a filter that ends on the day it starts is questioned.</summary>
        [Fact]
        public void TheTaskFilterTakesItsDatesFromThePickerAndQuestionsAnEndOnTheStartDay()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                const string Panel = "UI/Views/MainView/ViewPanel/TaskPanel/", Picker = "DatePickerModal/DatePicker/";
                string dump = app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click " + Panel + "StartTime", "wait 1",
                    "select " + Picker + "Year 0", "select " + Picker + "Month 0", "select " + Picker + "Day 0", "click " + Picker + "OK", "wait 1",
                    "click " + Panel + "EndTime", "wait 1", "click " + Picker + "OK", "wait 1", "dump");
                Assert.Contains("StartTime  text=\"" + (DateTime.Now.Year - 1) + "-01-01\"", dump);
                Assert.DoesNotContain("请核对时间条件信息!", dump);
                dump = app.Lines("click " + Panel + "EndTime", "wait 1", "select " + Picker + "Year 0", "select " + Picker + "Month 0",
                    "select " + Picker + "Day 0", "click " + Picker + "OK", "wait 1", "dump");
                Assert.Contains("请核对时间条件信息!", dump);
            }
        }
    }
}
