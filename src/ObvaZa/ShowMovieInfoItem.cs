/*
 * Shows one movie entry from the bound data model. The movie name fills the label, and a
 * single-source query plus a layer title are added to that same model. A click opens the source
 * view with the model, and the icon is downloaded by file name and then loaded into the image as a
 * texture.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ShowMovieInfoItem : ViewItem, IAutomationField
    {
        [ViewField]
        RawImage Image;
        [ViewField]
        Text Text;
        public ShowMovieInfoItem(DataModel data)
        {
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Without bound data the item keeps its empty label and image and gets no click
            // handler.
            if (data != null)
            {
                var info = data.GetData<MovieInfo>();
                Text.text = info.movname;

                var si = new SourceInfo();
                si.select = SelectSourceType.Single;
                si.stid = info.stid;
                si.sid = 2550;

                var li = new LayerInfo();
                li.Name = Text.text;

                // These records are added before the click handler is attached, so the model that
                // reaches ToSourceView already carries them.
                data.AddData(si,li);

                ahp.GetComponent<Button>().onClick.AddListener(() =>
                {
                    Controller.Call<Page>().ToSourceView(null, data);
                });

                Require.WebDownLoad(Config.SoueceType.movieIco, info.filename + ".png",
                    path =>
                    {
                        RabbitUtility.LoadTexture(path, tex =>
                          {
                              Image.texture = tex;
                          });
                    });
            }
        }
    }
}
