/*
 * Lists the current user's saved viewing records, newest first, as image items in the scroll
 * content. Each file in the user's Remenber folder is loaded as a MovieInfo and converted to an
 * ImageInfo. It is then shown with its bottom part hidden.
 */
namespace ObvaZa
{
    using UnityEngine;
    using BralaDor;
    using System.IO;
    using System.Linq;
    using UnityEngine.Events;


    public class LearnRemenber : ScrollView, IAutomationField
    {
        public LearnRemenber(string name) : base(name)
        {
            TitleName = "学习记录";
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            string path = string.Format(Application.persistentDataPath + "/PersonalData/{0}/Remenber/", UserMger.Ins.User.ID);
            // CreateDirectory does nothing if the folder already exists; on a first visit the
            // folder is empty and no items are built.
            Directory.CreateDirectory(path);
            string[] strs = Directory.GetFiles(path);

            // GetFiles returns full paths; sorting by creation time, descending, puts the latest
            // record at the top.
            strs = strs.OrderByDescending(x => new FileInfo(x).CreationTime).ToArray();

            foreach (var item in strs)
            {
                string name = Path.GetFileName(item);
                // LoadObject gets a user-folder-relative path rebuilt from the file name, not the
                // full path that GetFiles returned.
                MovieInfo info = RabbitUtility.LoadObject<MovieInfo>(string.Format("/PersonalData/{0}/Remenber/{1}", UserMger.Ins.User.ID, name), false);

                ImageInfo im = ImageInfo.MovieToImage(info);

                ImageInfoItem image = new ImageInfoItem(DataModel.CreateDatas(im, info));
                // HideBottom runs inside the creation callback, after Show, so it acts on the
                // built item.
                image.Created(scrollRect.content, () =>
                {
                    image.Show();
                    image.HideBottom();
                });
            }
        }



        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }

    }
}
