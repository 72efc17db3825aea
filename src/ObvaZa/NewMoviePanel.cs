/*
 * Shows a movie resource: author, duration, date and introduction text plus a video player. For
 * the NormalTC type the record comes from the DataModel during Initialize; for NormalLore and
 * TaskLore it is fetched from the server when the panel is shown. Both paths store the record in
 * curMovie and then call InitInfo and LoadBigData. LoadBigData builds the player once and, for a
 * logged-in user, writes the record to a per-user history folder. Player scale events hide and
 * restore the detail sections, and playback reaching 90% reports a score once.
 */
using UnityEngine;
using UnityEngine.Events;
using BralaDor;
using UnityEngine.UI;
using System.IO;
using System.Linq;

namespace ObvaZa
{
    public class NewMoviePanel : SourcePanel, IAutomationField
    {
        [ViewField]
        private RectTransform ModalBody;
        [ViewField]
        private RectTransform Movies;
        [ViewField]
        private RectTransform MovieInfo;
        [ViewField]
        private RectTransform Introduction;
        [ViewField]
        private RectTransform TalkPanel;
        [ViewField]
        private Text Author;
        [ViewField]
        private Text TimeLong;
        [ViewField]
        private Text Date;
        [ViewField]
        private Text Content;
        [ViewField]
        private GameObject nomovie;

        protected View ParentView;
        private Movie movie;
        public UnityAction onMovieCreate;
        private MovieInfo curMovie;
        public UnityAction onMovieScaled;

        /// <summary>
        /// Holds the scale state most recently requested through the player's onScale event.
        /// </summary>
        public bool isScaled = false;

        public NewMoviePanel(View parentView, DataModel data)
        {
            this.ParentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            sourceInfo = data.GetData<SourceInfo>();
            // Only NormalTC loads its data here. The lore types wait for Show, which goes through
            // LoadNormalData.
            if (sourceInfo.select == SelectSourceType.NormalTC)
            {
                MovieInfo movieInfo = data.GetData<MovieInfo>();
                InitInfo(movieInfo);
                curMovie = movieInfo;
                LoadBigData();
            }
        }

        public override void Show()
        {
            base.Show();
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            if ((sourceInfo.select == SelectSourceType.NormalLore) || (sourceInfo.select == SelectSourceType.TaskLore))
            {
                // The detail sections start hidden. In this class, only OtherState(true) turns
                // them back on, which happens when the player scales down.
                MovieInfo.gameObject.SetActive(false);
                Introduction.gameObject.SetActive(false);
                TalkPanel.gameObject.SetActive(false);

                int id = sourceInfo.tid;
                Controller.Call<Routes>().GetMovie(id, (MovieInfo[]datas) =>
                    {
                        MovieInfo movieInfo = null;
                        // Only the first result is used. If the list is empty, a placeholder
                        // record is built with timelong "0" so that double.Parse in InitInfo
                        // succeeds, and the no-movie marker is shown. If a movie exists, the
                        // marker object is removed instead.
                        if (datas.Length > 0)
                        {
                            movieInfo = datas[0];
                            Object.DestroyImmediate(nomovie);
                        }
                        else
                        {
                            movieInfo = new MovieInfo();
                            movieInfo.sakka = "暂无";
                            movieInfo.timelong = "0";
                            movieInfo.zikan = "暂无";
                            movieInfo.pannhuretto = "暂无";
                            nomovie.SetActive(true);
                        }
                        curMovie = movieInfo;
                        InitInfo(movieInfo);
                        LoadBigData();
                    });
            }
        }

        /// <summary>
        /// Creates a user talk item under ModalBody and shows its view from the onCreate callback.
        /// </summary>
        private void InitTalk()
        {
            UserTalkItem talk = new UserTalkItem(ParentView, null);
            talk.Create(ModalBody);
            talk.onCreate = (UnityAction<View>)System.Delegate.Combine(talk.onCreate, (UnityAction<View>)((View view) =>
                {
                    view.Show();
                }));
        }

        private void InitInfo(MovieInfo info)
        {
            // Values are appended to the existing label text, so any prefix already in a label
            // stays in front of the value.
            Author.text += info.sakka;
            // timelong must parse as a double. It is rendered with the "mm:ss" pattern.
            TimeLong.text += RabbitUtility.FormatTime(double.Parse(info.timelong), "mm:ss");
            Date.text += info.zikan;
            Content.text += info.pannhuretto;
            if (onDataLoaded != null)
            {
                onDataLoaded.Invoke();
            }
        }

        public override void LoadBigData()
        {
            base.LoadBigData();
            if (curMovie != null)
            {
                if (curMovie.HasMovie())
                {
                    // The player is created only the first time, even if LoadBigData runs again.
                    if (movie == null)
                        InitMovie(curMovie);
                    if (UserMger.Ins.isLogin)
                    {
                        string localPath = string.Format(Application.persistentDataPath + "/PersonalData/{0}/Remenber/", UserMger.Ins.User.ID);
                        Directory.CreateDirectory(localPath);
                        string[] paths = Directory.GetFiles(localPath);
                        // The files are sorted newest first, so the last entry is the oldest. When
                        // ten or more files exist, only that oldest one is deleted before the new
                        // record is saved.
                        paths = paths.OrderByDescending(x => new FileInfo(x).CreationTime).ToArray();
                        if (paths.Length >= 10)
                            File.Delete(paths[paths.Length - 1]);
                        // The file name combines the user id with the movie id.
                        RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/Remenber/movie_{1}", UserMger.Ins.User.ID, curMovie.id), curMovie);
                    }

                }
            }
        }

        private void InitMovie(MovieInfo info)
        {
            Controller.Call<Routes>().MovieLook(info.id, (ResultData data) =>
                {
                    if (!data.Success())
                    {
                    }
                });
            // The stream URL is built from the storage pattern "movie/{filename}.{extension}", and
            // the source's Limited setting is passed to the player.
            movie = new Movie(string.Empty, Config.config.GetStorageUrl("movie/{0}.{1}", info.filename, info.entension), sourceInfo.Limited);
            movie.Create(Movies);
            movie.onCreate = (UnityAction<View>)(m =>
                  {
                      if (onMovieCreate != null)
                          onMovieCreate.Invoke();
                      m.Show();
                  });
            // onScale fires when a scale change starts. It hides the parent's back control,
            // restores the detail sections when shrinking, and records the new state in isScaled.
            movie.onScale += (UnityAction<bool>)((bool state) =>
                {
                    SourceView view = ParentView as SourceView;
                    view.SetShowBack(false);
                    if (!state)
                    {
                        OtherState(true);
                    }
                    this.isScaled = state;
                });
            // onScaled fires when the change finishes. Enlarging hides the detail sections.
            // Shrinking invokes onMovieScaled and then clears it, so a caller's handler runs only
            // once.
            movie.onScaled += (UnityAction<bool>)((bool state) =>
                {
                    if (state)
                    {
                        OtherState(false);
                    }
                    if (!state)
                    {
                        if (onMovieScaled != null)
                        {
                            onMovieScaled.Invoke();
                            onMovieScaled = null;
                        }
                    }
                });
            movie.onProgress += (float value) =>
                {
                    // At 0.9 progress, GetScore(2, 1) is sent. Both isSendScore and clearing
                    // onProgress stop it from being sent again.
                    if (value >= 0.9f && !isSendScore)
                    {
                        if (GetScore != null) GetScore(2, 1);
                        movie.onProgress = null;
                        isSendScore = true;
                    }
                };
        }

        /// <summary>
        /// Shows or hides the info, introduction and talk sections together.
        /// </summary>
        private void OtherState(bool state)
        {

            MovieInfo.gameObject.SetActive(state);
            this.Introduction.gameObject.SetActive(state);
            this.TalkPanel.gameObject.SetActive(state);
        }

        public override void Destroy()
        {
            base.Destroy();
            // The player is created separately from the panel's own view, so it is destroyed here
            // as well.
            if (movie != null)
                movie.Destroy();
        }
    }
}
