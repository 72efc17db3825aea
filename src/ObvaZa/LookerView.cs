/*
 * Shows a downloaded 3D model on a landscape screen, with side panels, animation buttons and a
 * rich-text introduction panel. Show fetches model record 951, loads its asset bundle and
 * instantiates it, then Set wires the camera, animation states, focus and ModelController before
 * SetEvents binds the UI. At the same time, LoadXML reads the catalogue and file tree from
 * persistent storage or downloads them. Once catalogue, file tree and model are all set, SetRight
 * builds one toggle per catalogue entry. Selecting an entry loads its introduction XML, and the
 * links in that text focus and highlight scene objects.
 */
using System;
using System.Collections.Generic;

using RabbitSQLite;
using BralaDor;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace ObvaZa
{
	public class LookerView : ScrollView, IAutomationField
	{
		#region 

		[ViewField]
		RectTransform Top;
		[ViewField]
		RectTransform Bottom;
		[ViewField]
		RectTransform Left;
		[ViewField]
		RectTransform Right;
		/// <summary>
		/// Parent of the catalogue toggles built by SetRight; its ToggleGroup makes them mutually
		/// exclusive, and HideRight activates or deactivates its children.
		/// </summary>
		[ViewField]
		RectTransform RightContent;
		[ViewField]
		RectTransform BottomContent;
		[ViewField]
		RectTransform Center;
		/// <summary>
		/// Shown only while Transparency is on, and handed to ModelController in Set.
		/// </summary>
		[ViewField]
		Slider ColorSlider;
		[ViewField]
		Slider Progress;
		
		[ViewField]
		Button Reset;
		[ViewField]
		Button Anim;
		[ViewField]
		Button Split;
		[ViewField]
		Button ViewBack;
		[ViewField]
		Toggle Menu;
		[ViewField]
		Toggle RotateSelf;
		[ViewField]
		Toggle ChangeMaterial;
		[ViewField]
		Toggle Transparency;
		[ViewField]
		Toggle HideBottom;
		[ViewField]
		Toggle HideRight;

		[ViewField]
		TEXDraw Draw;
		#endregion



		#region	Runtime Vars
		/// <summary>
		/// The instantiated model; Back destroys it.
		/// </summary>
		GameObject clone ;
		ModelController mc;

		Animation ani;
		List<AnimationState> states = new List<AnimationState>();
		/// <summary>
		/// Filled in Set with the model's animation states keyed by name; the presence of "剖切" or
		/// "展开" decides whether the Anim or Split button is activated.
		/// </summary>
		Dictionary<string, AnimationState> dicStates = new Dictionary<string, AnimationState> ();

		string curClip;
		CameraController cam;
		/// <summary>
		/// Prefab loaded in Initialize and cloned once per catalogue entry.
		/// </summary>
		GameObject toggle;

		ModelFocus Focus;

		/// <summary>
		/// Set by FindFile; the text link handler reads its key/value list.
		/// </summary>
		IntroduceXmlRoot introduceRoot;
		List<IntroduceXmlRoot> intRootList = new List<IntroduceXmlRoot>();
		/// <summary>
		/// Root of the directory tree that FindFile searches by directory name.
		/// </summary>
		FileTree curFile;

		List<ModelAngleValueInfo> modelList;

		CatalogueXmlRoot root;

		ModelInfo model;
		#endregion

		public LookerView (string name):base(name){
			NoTitle = true;
			TitleName = string.Empty;
			DontCache = true;
		}

		/// <summary>
		/// Hides the title and state bar, switches the canvas to ScreenSpaceCamera and forces
		/// landscape; Back reverses each of these.
		/// </summary>
		protected override void Initialize (GameObject go)
		{
			base.Initialize (go);

			toggle = Resources.Load ("ViewItem/NormalItem/ModelToggle") as GameObject;

			ViewWrapper.Title.gameObject.SetActive (false);
			ViewWrapper.StateBar.gameObject.SetActive (false);


			ViewWrapper.RabbitCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			ViewWrapper.GetMainView ().SetActive (false);
			Camera.main.clearFlags = CameraClearFlags.SolidColor;
			Screen.orientation = ScreenOrientation.LandscapeLeft;

			cam = Camera.main.GetComponent<CameraController> ();
			if (cam == null)
				cam = Camera.main.gameObject.AddComponent<CameraController> ();
			// Reset sets cam.reset to true, and this clears it again whenever the controller fires
			// its action.
			cam.action += ()=>{cam.reset = false;};
		}

		/// <summary>
		/// Restores portrait, skybox clearing, the overlay canvas and the visible title and state
		/// bar, and leaves the camera at (0,0,-10) with no rotation before unused assets are
		/// unloaded.
		/// </summary>
		public override void Back(){
			base.Back ();
			UnityEngine.Object.Destroy (clone);
			Screen.orientation = ScreenOrientation.Portrait;
			Camera.main.clearFlags = CameraClearFlags.Skybox;
			Camera.main.transform.position = new UnityEngine.Vector3 (0, 1, -10);
			Camera.main.transform.eulerAngles = Vector3.zero;

			ViewWrapper.RabbitCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
			UnityEngine.Object.Destroy (clone);
			Camera.main.transform.position = new UnityEngine.Vector3 (0, 0, -10);
			Camera.main.transform.eulerAngles = Vector3.zero;

			ViewWrapper.Title.gameObject.SetActive (true);
			ViewWrapper.StateBar.gameObject.SetActive (true);

			Resources.UnloadUnusedAssets ();
		}

		/// <summary>
		/// Both loads finish asynchronously and in either order; SetRight waits for both.
		/// </summary>
		public override void Show ()
		{
			base.Show ();
			GetModelInfo (951);
			LoadXML ();
		}

		/// <summary>
		/// Runs only from Set, after the model is loaded, because the listeners use mc, ani and
		/// dicStates.
		/// </summary>
		void SetEvents(){

			Debug.LogError ("SetEvents");
	
			// Any camera operation closes the menu and the right panel by turning their toggles
			// off, which runs their listeners.
			cam.onOperator += ()=>{
				Menu.isOn = false;
				HideRight.isOn = false;
			};


			Menu.onValueChanged.AddListener ((bool state)=>{
				if(state)
				{
					RabbitUtility.PlayMove((value=>{Left.localScale = Vector3.one * value;}),null,9);
				}else
				{
					RabbitUtility.PlayMove((value=>{Left.localScale = Vector3.one * (1-value);}),null,9);}
			});

			Transparency.onValueChanged.AddListener((bool state)=>{ColorSlider.gameObject.SetActive(state);});
			Reset.onClick.AddListener(()=>{
				cam.reset = true;
				mc.Reset();
			});
			RotateSelf.onValueChanged.AddListener((bool state)=>{
				cam.rotateSelf = state;
			});
			ChangeMaterial.onValueChanged.AddListener ((bool state)=>{
				mc.ChangeMaterial(state);
			});
			if (dicStates.ContainsKey ("剖切")) {
				Anim.gameObject.SetActive (true);
				Anim.onClick.AddListener (() => {
					ani.CrossFade ("剖切");
				});
			}
			if (dicStates.ContainsKey ("展开")) {
				Split.gameObject.SetActive (true);
				Split.onClick.AddListener (() => {
					ani.CrossFade ("展开");
				});
			}
			ViewBack.onClick.AddListener(ViewWrapper.Title.BackClick);



			#region 底部隐藏
			// On: Bottom scales from 1 to 0 and Center's bottom offset shrinks from 100 to 0, so
			// the centre reaches the screen edge; off reverses this. At value 0.5 both are halfway
			// (scale 0.5, offset 50).
			HideBottom.onValueChanged.AddListener((bool state) => {
				RabbitUtility.PlayMove((value) => {
					if(state)
					{
						Bottom.localScale = Vector3.one * (1 - value);
						Center.offsetMin = new Vector2(0,100 * (1 - value));
					}
					else
					{
						Bottom.localScale = Vector3.one * (value);
						Center.offsetMin = new Vector2(0,100 * value );
					}
				},null,9);
			});
			#endregion



			#region 右侧隐藏
			// On: Right's left offset moves from 0 to -140, widening the panel; off moves it from
			// -140 back to 0. Children are toggled only when value is exactly 1, at the end of the
			// motion.
			HideRight.onValueChanged.AddListener((bool state) => {

				if (state)
				{
					RabbitUtility.PlayMove((value) =>{
						Right.offsetMin = new Vector2(-140 * value, 0);
						if(value == 1)
						{
							RightContent.SetChildActive(state);
						}
					},null,9);
				}else
				{
					RabbitUtility.PlayMove((value) =>{
						Right.offsetMin = new Vector2(140 * value - 140 , 0);
						if(value == 1)
						{
							RightContent.SetChildActive(state);
						}
					},null,9);
				}
			});
			#endregion




			// A clicked link word is matched against the introduction keys. The part of the value
			// before the first comma names a scene object, which is focused and highlighted if
			// found. Existing highlights are cleared either way, and the loop continues after a
			// match.
			Draw.GetComponent<TEXLink>().onClick.AddListener((words)=>{
				foreach(var k in introduceRoot.introduce.keyValueList)
				{
					if(k.key == words)
					{
						words = k.value.Split(',')[0];
						var go = GameObject.Find(words);
						if(go!=null)
						{
							Focus.FocusOn(go.transform);
						}
						mc.StopAllHighLight();
						if(go!=null)
						{
							mc.StartHighLighting(go.transform);
						}
					}
				}
			});
		}


		/// <summary>
		/// Takes the catalogue subtree for model.FileInfoName and adds one grouped toggle per child
		/// entry.
		/// </summary>
		void SetRight(){
			ToggleGroup group = RightContent.GetComponent<ToggleGroup>();
			CatalogueXml tree = root.ToTree().GetTree4Info(model.FileInfoName);


			for (int i = 0; i < tree.list.Count; i++)
			{
				CatalogueXml item = tree.list[i];

				GameObject itemGo = RightContent.AddChild(toggle);
				itemGo.FindChild<Text>("Label").text = item.name;
				Toggle tog = itemGo.GetComponent<Toggle>();
				tog.group = group;

				// item is declared inside the loop, so each closure keeps its own entry. Turning a
				// toggle on loads that entry's introduction and shows the bottom bar.
				tog.onValueChanged.AddListener((state)=>{
					if(state)
					{

						SetDrawText(item.name);
						HideBottom.isOn = false;
					}
				});

				itemGo.SetActive(true);

			}
		}
		void SetDrawText(string text){
			FindFile(curFile,text);
		}

		/// <summary>
		/// An existing local copy is always used as is; only a missing file is downloaded, written
		/// to disk and then parsed.
		/// </summary>
		void LoadXML(){
			string catalogueUrl = Config.config.GetServerXMLUrl() + "/Catalogue.xml";
			string localCatalogue = Application.persistentDataPath +"/Catalogue.xml";

			string localPath = Application.persistentDataPath + "/maintree";
			string fileTreeUrl = Config.config.GetServerXMLUrl() + "/maintree";

			if(System.IO.File.Exists(localCatalogue))
			{
				root = XmlTool.LoadFromXml<CatalogueXmlRoot>(localCatalogue);
			}else
			{
                Require.WebDownLoad(catalogueUrl, (bytes) =>
                {
                    System.IO.File.WriteAllBytes(localCatalogue, bytes);
                    root = XmlTool.LoadFromXml<CatalogueXmlRoot>(localCatalogue);
                });
			}

			if(System.IO.File.Exists(localPath))
			{
				curFile = RabbitUtility.LoadObject<FileTree>(localPath, true);
			}else
			{
                Require.WebDownLoad(fileTreeUrl, (bytes)=>{
				    System.IO.File.WriteAllBytes(localPath,bytes);
				    curFile = RabbitUtility.LoadObject<FileTree>(localPath, true);
			    });
			}
			// Polls until catalogue, file tree and model are all non-null, then calls SetRight
			// once.
			RabbitUtility.YieldReturn(()=>{return curFile != null && root != null && model != null;},SetRight);
		}

		/// <summary>
		/// Depth-first search by dirName. A match loads Introduce.xml from local storage, or
		/// downloads and caches it, and returns from that level only; the recursive call's return
		/// does not stop the caller's loop.
		/// </summary>
		void FindFile(FileTree file,string target){

			for(int i = 0 ; i <file.childNames.Count ; i++){
				FileTree item = file.childNames[i];
				if(item.dirName == target){

					string localDirPath = Application.persistentDataPath + "/" + item.fullName;
					string localFilePath = Application.persistentDataPath +"/" + item.fullName + "/Introduce.xml";
					if (System.IO.File.Exists(localDirPath)) {
						introduceRoot = XmlTool.LoadFromXml<IntroduceXmlRoot>(localFilePath);
						Draw.text = introduceRoot.introduce.content;
					}
					var url = BralaDor.Config.config.GetServerXMLUrl() + item.fullName + "/Introduce.xml";


					if(System.IO.File.Exists(localFilePath)){
						introduceRoot = XmlTool.LoadFromXml<IntroduceXmlRoot>(localFilePath);
						Draw.text = introduceRoot.introduce.content;
					}else
					{

                        Require.WebDownLoad(url, (bytes) =>
                        {

                            // The download target directory may not exist on first use.
                            if (!System.IO.Directory.Exists(localDirPath))
                            {
                                System.IO.Directory.CreateDirectory(localDirPath);
                            }
                            System.IO.File.WriteAllBytes(localFilePath, bytes);

                            introduceRoot = XmlTool.LoadFromXml<IntroduceXmlRoot>(localFilePath);
                            Draw.text = introduceRoot.introduce.content;
                        });
					}
					return;
				}else{
					FindFile(item,target);
				}
			}
		}

		void LoadLocalModel()
		{
			string localPath = System.IO.Path.Combine(UnityEngine.Application.dataPath, "楼梯的组成.unity3d");


			var ab = RabbitUtility.LoadAssetBundle(localPath);
			clone = GameObject.Instantiate (ab.LoadAllAssets<GameObject>()[0]);
		}
		void LoadNetModel(){
			string path = string.Empty;
			Require.WebDownLoad(Config.SoueceType.assetbundle,path,(bytes)=>{
				
			});
		}

		/// <summary>
		/// Uses only the first returned record; the asset name is MD5 followed by Type. An empty
		/// result leaves model null, so SetRight never runs.
		/// </summary>
		void GetModelInfo(int id = 951){
			Controller.Call<Routes>().GetModelByID(id,(datas)=>{
				if(datas!=null && datas.Length>0)
				{
					model = datas[ 0 ];
					LoadModel(model.MD5 + model.Type);
				}
			},(error)=>{
				Debug.LogError(error);
			});
		}

		void LoadModel(string path)
		{
			Controller.Call<PublicController>().LoadModelAB(path,(ab)=>{
				clone = GameObject.Instantiate (ab.LoadAllAssets<GameObject>()[0]);
				Set();
			});
		}

		/// <summary>
		/// Order matters: the camera is initialised on the positioned clone, animation states are
		/// collected before SetEvents checks them, and the slider is assigned before mc.Init.
		/// </summary>
		void Set(){
			clone.transform.position = Vector3.zero;


            cam.Init(clone.transform);

            ani = clone.GetComponent<Animation>();
			if (ani != null && ani.GetClipCount () > 0) {
				foreach (AnimationState state in ani) {
					// Duplicate state names keep the first entry.
					if (!dicStates.ContainsKey (state.name)) {
						dicStates.Add (state.name, ani [state.name]);
					}
				}
			}
			if(cam.GetComponent<ModelFocus>()!=null)
			{
				Focus = cam.GetComponent<ModelFocus>();
			}else{
			    Focus = cam.gameObject.AddComponent<ModelFocus>();
			}
			

            mc = clone.AddComponent<ModelController>();
            mc.slider = ColorSlider;
            mc.Init();



			SetEvents();
		}
    }



	/// <summary>
	/// One directory node; dirName is matched against catalogue names, and fullName is the path
	/// under persistent data and the server.
	/// </summary>
	[Serializable]
	public class FileTree
	{
		public string fullName;
		public string dirName;
		public List<FileTree> childNames;
		public FileTree(string name,string fullName)
		{
			this.dirName = name;
			this.fullName = fullName;
			childNames = new List<FileTree>();
		}
	}
	/// <summary>
	/// A model record; MD5 plus Type names its asset bundle, and FileInfoName selects the catalogue
	/// subtree.
	/// </summary>
	[Serializable]
	public class ModelInfo : SQLObject
	{
		public int ID;
		public int MatID;
		public int ApplyState;
		public string FileInfoName;
		public string Type;
		public string MD5;
		public long Size;
		public int FileInfoID;
		public DateTime CreateTime;
	}
}
