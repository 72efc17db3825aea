/*
 * Starts the app twice on the same data path: the first start, with nothing saved, shows the
 * MainBigPage intro, and the second, reusing what the first left behind, lands on MainView. A
 * server whose apk 9 is marked with State 0 stops start-up at PleaseUpdateView.
 */
using ObvaZa;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheIntroAndTheNextOneMainView()
        {
            string data;
            using (var app = new App())
            {
                data = app.DataPath;
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("MainBigPage") != null, 10f));
            }
            using (var app = new App(dataPath: data))
            {
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
            }
        }

        [Fact]
        public void AStoppedVersionShowsPleaseUpdate()
        {
            using (var app = new App(s => s.Store.MarkApk(9, "State", 0)))
            {
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is PleaseUpdateView, 10f));
            }
        }
    }
}
