/*
 * Shows one source's video section: author, date and description labels, a Movie player created
 * under Movies, and a no-video placeholder. The data arrives by one of two routes. When the
 * SourceInfo selection is Movie, the DataModel already carries a single MovieInfo and Initialize
 * fills the labels; otherwise the info panels are hidden and LoadNormalData fetches the source's
 * movie list by tid. LoadBigData waits until either route has filled curMovieArray, then builds
 * the players and, for a logged-in user, records each movie in a capped per-user history folder.
 * MovieCreate connects player events to the host view and to score reporting, and Destroy disposes
 * the player and any decrypted temp files.
 */
using BralaDor;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class MoviePanel : SourcePanel, IAutomationField
    {
        [ViewField] private RectTransform ModalBody;
        [ViewField] private RectTransform Movies;
        [ViewField] private RectTransform MovieInfo;
        [ViewField] private RectTransform Introduction;
        [ViewField] private RectTransform TalkPanel;
        [ViewField] private Text Author;
        [ViewField] private Text TimeLong;
        [ViewField] private Text Date;
        [ViewField] private Text Content;

        [ViewField] private GameObject nomovie;

        protected View ParentView;
        /// <summary>
        /// Holds only the latest Movie built by InitMovie, and that is the one Destroy disposes.
        /// </summary>
        private Movie movie;
        /// <summary>
        /// Sized to match curMovieArray; LoadBigData builds a player only for a slot that is still
        /// null.
        /// </summary>
        private Movie[] movieArray;
        public UnityAction onMovieCreate;
        private MovieInfo curMovie;
        /// <summary>
        /// Filled by Initialize or by the LoadNormalData callback; LoadBigData polls it until it is
        /// non-empty.
        /// </summary>
        private MovieInfo[] curMovieArray;
        /// <summary>
        /// Fired once, when the player leaves the scaled state, and then cleared, so a caller has
        /// to set it again for the next time.
        /// </summary>
        public UnityAction onMovieScaled;
        /// <summary>
        /// Mirrors the latest state reported by the player's onScale.
        /// </summary>
        public bool isScaled;
        /// <summary>
        /// Copied onto each Movie only when the host has supplied one.
        /// </summary>
        public Func<float> GetOffset;
        /// <summary>
        /// Receives the onScale state so that the host can toggle its other views.
        /// </summary>
        public UnityAction<bool> OthersSetActive;

        public MoviePanel(View parentView, DataModel data)
        {
            ParentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // sourceInfo has to be present in the DataModel, because its select value chooses
            // which data route is taken below.
            sourceInfo = data.GetData<SourceInfo>();

            //因为有视频和动画会出现两种含义不一样的data
            //只有视频才会去跳整个流程

            if (sourceInfo.select == SelectDataType.Movie)
            { 
                MovieInfo movieInfo = data.GetData<MovieInfo>();
                // On this route the DataModel carries one MovieInfo directly, so it is wrapped as
                // a one-item array and movieArray is sized to match.
                curMovieArray = new MovieInfo[] { movieInfo };
                movieArray = new Movie[curMovieArray.Length];
                InitInfo(curMovieArray.ToList());
            }
            else
            {
                // On this route the info panels stay hidden; the labels are filled once the
                // LoadNormalData request returns.
                MovieInfo.gameObject.SetActive(false);
                Introduction.gameObject.SetActive(false);
                TalkPanel.gameObject.SetActive(false);
            }
            // Shows a zero length until the player reports the real one through getTimelong.
            TimeLong.text = "时长 : " + "00:00";
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();

            // Only the non-Movie route fetches here, because the Movie route already filled
            // curMovieArray in Initialize.
            if (sourceInfo.select != SelectDataType.Movie)
            {
                int sourceID = sourceInfo.tid;
                var miList = new System.Collections.Generic.List<MovieInfo>();
                Controller.Call<Routes>().GetSourceInfo(sourceID, RequireSourceType.movie, (datas) =>
                {
                    movieArray = new Movie[datas.Length];
                    if (datas.Length > 0)
                    {
                        foreach (SourcesInfo sourcesInfo in datas)
                        {
                            miList.Add(sourcesInfo.ToMovieInfo());
                        }
                        // With real movies the placeholder is destroyed outright, so it cannot be
                        // shown again on this panel.
                        UnityEngine.Object.DestroyImmediate(nomovie);
                    }
                    else
                    {
                        // With no movies the panel hides and shows nomovie, and one MovieInfo
                        // whose three text fields read 暂无 still gives the labels text.
                        Hide();
                        MovieInfo emptyInfo = new MovieInfo();
                        miList.Add(emptyInfo);
                        miList[0].sakka = "暂无";
                        miList[0].zikan = "暂无";
                        miList[0].pannhuretto = "暂无";
                        nomovie.SetActive(true);
                    }
                    // Assigned before InitInfo so that LoadBigData's wait can finish with this
                    // array.
                    curMovieArray = miList.ToArray();
                    InitInfo(miList);
                });
            }
        }

        void InitTalk()
        {
            UserTalkItem item = new UserTalkItem(ParentView);
            item.Create(ModalBody);
            item.onCreate += (view) => { view.Show(); };
        }

        void InitInfo(MovieInfo info)
        {
            Author.text += info.sakka;
            Date.text += info.zikan;
            Content.text += info.pannhuretto;

            RabbitUtility.YieldReturn(() =>
            {
                if (Content)
                {
                    return Content.rectTransform.sizeDelta.y > 0;
                }
                return true;
            }, () =>
            {
                if (Content)
                {
                    LayoutElement lay = Content.GetComponent<LayoutElement>();
                    float size = Content.rectTransform.sizeDelta.y;
                    if (size >= 120)
                    {
                        Content.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            lay.preferredHeight = lay.preferredHeight > 0 ? -1 : 120;
                        });
                        lay.preferredHeight = 120;
                    }
                }
            });

            if (onDataLoaded != null)
            {
                onDataLoaded();
            }
        }

        void InitInfo(System.Collections.Generic.List<MovieInfo> infos)
        {
            // Each info's sakka, zikan and pannhuretto are appended to the labels, not set, so
            // several infos run together after whatever text the labels already held.
            foreach (MovieInfo info in infos)
            {
                Author.text += info.sakka;
                Date.text += info.zikan;
                Content.text += info.pannhuretto;

                // Waits until Content has been laid out to a nonzero height, because the height is
                // only known after layout. The wait also ends if Content has been destroyed.
                RabbitUtility.YieldReturn(() =>
                {
                    if (Content)
                    {
                        return Content.rectTransform.sizeDelta.y > 0;
                    }
                    return true;
                }, () =>
                {
                    if (Content)
                    {
                        LayoutElement lay = Content.GetComponent<LayoutElement>();
                        float size = Content.rectTransform.sizeDelta.y;
                        // Text 120 units tall or more is clamped to 120, and the Content button
                        // toggles preferredHeight between -1, which LayoutElement treats as unset
                        // so the full text shows, and 120. Example: a 300-tall description starts
                        // at 120, one tap shows all 300, and another tap returns it to 120.
                        // Shorter text gets no toggle.
                        if (size >= 120)
                        {
                            Content.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                lay.preferredHeight = lay.preferredHeight > 0 ? -1 : 120;
                            });
                            lay.preferredHeight = 120;
                        }
                    }
                });

                // Raised once per info, so a list of three infos raises it three times.
                if (onDataLoaded != null)
                {
                    onDataLoaded();
                }
            }
        }

        public override void LoadBigData()
        {
            base.LoadBigData();

            // Waits for either data route to fill curMovieArray; the LoadNormalData callback
            // always adds at least one info, so the wait can finish on that route.
            RabbitUtility.YieldReturn(() => { return curMovieArray != null && curMovieArray.Length > 0; }, () =>
            {
                int index = 0;
                foreach (MovieInfo info in curMovieArray)
                {
                    if (info.HasMovie())
                    {
                        // A player is built only for infos that report a movie and whose
                        // movieArray slot is still empty.
                        if (movieArray[index] == null)
                        {
                            InitMovie(info);
                        }

                        if (UserMger.Ins.isLogin)
                        {
                            // The history folder is per user ID and is created if missing, so that
                            // GetFiles does not fail on the first save.
                            string dir = string.Format(Application.persistentDataPath + "/PersonalData/{0}/Remenber/", UserMger.Ins.User.ID);
                            Directory.CreateDirectory(dir);

                            string[] files = Directory.GetFiles(dir);
                            // Sorted newest first by creation time, so Last() is the oldest file.
                            // Example: with 10 files already present, the oldest is deleted and
                            // then this movie's file is saved.
                            files = files.OrderByDescending(x => new FileInfo(x).CreationTime).ToArray();
                            if (files.Length >= 10)
                            {
                                File.Delete(files.Last());
                            }

                            // The file name is built from info.id, so the path is the same for
                            // every save of the same movie by the same user.
                            RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/Remenber/movie_{1}", UserMger.Ins.User.ID, info.id), info, false);
                        }
                    }
                    index++;
                }
            });
        }

        void InitMovie(MovieInfo info)
        {
            // If a local .rtvideo copy named by md5 exists, it is decrypted into its own temp file
            // (named by md5) under persistentDataPath and played from there. Otherwise the video is streamed from
            // the upload URL.
            string recordDir = PublicController.GetMovieDir() + info.md5 + ".rtvideo";
            string tempDir = PublicController.GetMovieTempDir() + info.md5;

            if (File.Exists(recordDir))
            {
                byte[] tempData = PublicController.Decrpty(recordDir);
                // Destroy rebuilds this same persistentDataPath + "\\temp_" + md5 + ".mp4" path to
                // delete the file, so the two have to change together.
                string tempVideoPath = Application.persistentDataPath + "\\temp_" + info.md5 + ".mp4";
                File.WriteAllBytes(tempVideoPath, tempData);
                // sourceInfo.Limited is passed to every player, whether it plays from a local copy
                // or streams.
                movie = new Movie(this, tempVideoPath, sourceInfo.Limited,null,false);
                MovieCreate(movie);
            }
            else
            {
                movie = new Movie(this, Config.config.GetUploadUrl("{0}{1}?type=rtvideo", info.filename, info.entension), sourceInfo.Limited, null, false);
                MovieCreate(movie);
            }
        }

        void InitMovie(MovieInfo[] info)
        {
            // Makes the same choice between local copy and stream for each info; each iteration
            // replaces movie, so only the last player stays referenced.
            foreach (MovieInfo movieInfo in info)
            {
                string recordDir = PublicController.GetMovieDir() + movieInfo.md5 + ".rtvideo";
                string tempDir = PublicController.GetMovieTempDir() + movieInfo.md5;

                if (File.Exists(recordDir))
                {
                    byte[] tempData = PublicController.Decrpty(recordDir);
                    string tempVideoPath = Application.persistentDataPath + "\\temp_" + movieInfo.md5 + ".mp4";
                    File.WriteAllBytes(tempVideoPath, tempData);
                    movie = new Movie(this, tempVideoPath, sourceInfo.Limited, null, false);
                    MovieCreate(movie);
                }
                else
                {
                    movie = new Movie(this, Config.config.GetUploadUrl("{0}{1}?type=rtvideo", movieInfo.filename, movieInfo.entension), sourceInfo.Limited, null, false);
                    MovieCreate(movie);
                }
            }
        }

        void MovieCreate(Movie movie)
        {
            if (GetOffset != null)
            {
                movie.GetOffset = GetOffset;
            }
            movie.Create(Movies);
            // On creation, onMovieCreate is raised first and the player is shown afterwards.
            movie.onCreate = (m) =>
            {
                if (onMovieCreate != null)
                {
                    onMovieCreate();
                }
                m.Show();
            };
            // While the player is scaled, the RabbitScrollRect on the parent view's first child is
            // disabled so that drags do not scroll the page; it is re-enabled on exit. The state
            // is also passed to OthersSetActive and stored in isScaled.
            movie.onScale += (state) =>
            {
                if (OthersSetActive != null)
                {
                    OthersSetActive(state);
                }
                isScaled = state;
                ParentView.rectTransform.GetChild(0).GetComponent<RabbitScrollRect>().enabled = !state;
            };
            movie.onScaled += (state) =>
            {
                if (!state && onMovieScaled != null)
                {
                    onMovieScaled();
                    onMovieScaled = null;
                }
            };
            // The score is reported once per panel. At 90% progress (value 0.9 or more),
            // GetScore(2, 1) is called if it is set, then every onProgress handler is cleared and
            // isSendScore blocks any repeat.
            movie.onProgress += (value) =>
            {
                if (value >= 0.9F && !isSendScore)
                {
                    if (GetScore != null)
                    {
                        GetScore(2, 1);
                    }
                    movie.onProgress = null;
                    isSendScore = true;
                }
            };
            // Replaces the zero placeholder set in Initialize once the player reports its length.
            movie.getTimelong += (timelong) => { TimeLong.text = "时长 : " + timelong; };
        }

        void OtherState(bool state)
        {
            MovieInfo.gameObject.SetActive(state);
            Introduction.gameObject.SetActive(state);
            TalkPanel.gameObject.SetActive(state);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Only the latest player is destroyed; temp files are removed next.
            movie?.Destroy();
            // Removes the decrypted copies written by InitMovie, if there are any.
            if (curMovieArray != null)
            {
                // Each path is rebuilt from md5 the same way InitMovie builds it, and a missing
                // file is skipped.
                foreach (MovieInfo info in curMovieArray)
                {
                    string tempVideoPath = Application.persistentDataPath + "\\temp_" + info.md5 + ".mp4";
                    if (File.Exists(tempVideoPath))
                    {
                        File.Delete(tempVideoPath);
                    }
                }
            }
        }
        public override void Show()
        {
            base.Show();
        }
    }
}
