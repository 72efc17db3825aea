/*
 * Displays a 3D model in a viewer screen. On initialization it turns on the first camera under
 * "CameraGroup" with a skybox and turns off the second. It then loads the model either from a
 * Resources prefab, when a ModelData is present, or from an asset bundle looked up by the
 * NormalData index. The prefab path goes through Set, which records the start position and adds
 * drag, gesture, light and button handlers. The bundle path instead points the main camera's
 * CameraController and ModelFocus at the clone. OnEnable and OnDisable show and hide the clone,
 * and Back destroys the clone and light and restores the camera group.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System;
namespace ObvaZa
{
    /// <summary>
    /// 模型操作界面
    /// </summary>
    public class ModelView : ShareView, IAutomationField
    {


        #region Field


        [ViewField]
        private Button White;
        [ViewField]
        private Button Default;
        [ViewField]
        private Button Reset;
        [ViewField] 
        private Button LoreBtn;
        [ViewField]
        private Slider ProgressSlider;

        private GameObject parent;
        /// <summary>
        /// 克隆模型
        /// </summary>
        private GameObject clone;
        /// <summary>
        /// 补光灯光源
        /// </summary>
        private GameObject light1;

        /// <summary>
        /// 初始位置
        /// </summary>
        private Vector3 bornPostion;

        private Image img;
        #endregion

        #region Constructions

        public ModelView(string name) : base(name)
        {
            this.NoTitle = true;
            this.DontCache = true;
        }
        #endregion


        #region Life Cycle

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            img = this.gameObject.GetComponent<Image>();

            // The camera group must exist in the scene. Find returns null otherwise, and the
            // .transform access throws before the try block is reached.
            Transform camGroup = GameObject.Find("CameraGroup").transform;
            // If the group has fewer than two children, GetChild(1) throws. The catch then repeats
            // the first-camera setup without touching a second child.
            try
            {
                camGroup.transform.GetChild(0).gameObject.SetActive(true);
                camGroup.transform.GetChild(0).GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;

                camGroup.transform.GetChild(1).gameObject.SetActive(false);
                Camera.main.gameObject.SetActive(true);
            }
            catch (Exception)
            {
                camGroup.transform.GetChild(0).gameObject.SetActive(true);
                camGroup.transform.GetChild(0).GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;

                Camera.main.gameObject.SetActive(true);
            }

            Debug.LogError("1");

            // Loading runs only after the cameras are switched, so the model appears under the
            // skybox camera.
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // A ModelData in the view's data selects the local prefab path. Without one, the
            // NormalData index drives a remote lookup.
            if (data.GetData<ModelData>()!=null)
            {
                // The prefab is looked up under "Models/Prefabs/" plus the model name inside a
                // Resources folder. If no such prefab exists, Load returns null and Instantiate
                // throws.
                var pre = Resources.Load<GameObject>("Models/Prefabs/" + data.GetData<ModelData>().name) as GameObject;
                clone = GameObject.Instantiate(pre);
                // Set reads clone, so it must run only after the instantiation above.
                Set();
            }
            else
            {
                LoadMaterialModel();
            }
        }

        #region 设置本地模型
        private void Set()
        {
            // The position is captured before any rotation, gesture or drag can move the clone, so
            // Reset can return the clone to where it spawned.
            bornPostion = clone.transform.localPosition;

            var gesture = clone.AddComponent<Gesture>();
            gesture.space = Space.World;
            if (data.GetData<ModelData>() != null)
            {
                // Only a model named "Stair" gets a fixed starting rotation of Euler(300, 190,
                // -45). Every other model keeps its prefab rotation.
                if (data.GetData<ModelData>().name == "Stair")
                {
                    clone.transform.rotation = Quaternion.Euler(300, 190, -45);
                }
            }
           
           
            Drag drag;
            // The Drag goes on the child named "Model" when that lookup succeeds. If the lookup
            // throws, for example because no such child exists and .gameObject is read from a null
            // result, the Drag goes on the clone's root instead.
            try
            {
                drag = clone.FindChild<Transform>("Model").gameObject.AddComponent<Drag>();
            }
            catch (Exception)
            {
                drag = clone.gameObject.AddComponent<Drag>();
            }
            
            drag.type = ModelType.NormalModel;

            // The new light object has a default transform. A directional light shines along its
            // forward axis, so this one lights the scene along world +Z.
            Camera.main.backgroundColor = Color.white;
            light1 = new GameObject();
            Light l1 = light1.AddComponent<Light>();
            l1.type = LightType.Directional;
            // The White, Default and Reset handlers are wired only on this prefab path. The bundle
            // path adds just its own Reset listener.
            SetButtonClicks();
        }
#endregion

        #region 加载材质模型
        private void LoadMaterialModel()
        {
            var route = Controller.Call<Routes>();
            // The model is looked up by the NormalData index, and the final argument to
            // GetModelByID is null.
            route.GetModelByID
                (
                    data.GetData<NormalData>().index,
                    (ModelInfo[] model) =>
                    {
                        // An empty result loads nothing and leaves clone null, which the null
                        // checks in OnEnable, OnDisable and Back tolerate.
                        if (model.Length > 0)
                        {
                            var pc = Controller.Call<PublicController>();
                            // The bundle key is the MD5 string followed directly by the Type
                            // string, with no separator.
                            pc.LoadModelAB
                                (
                                    model[0].MD5 + model[0].Type,
                                    (AssetBundle ab) =>
                                    {
                                        // Only the first GameObject asset in the bundle is
                                        // instantiated. A bundle with no GameObject assets makes
                                        // the [0] index throw.
                                        clone = GameObject.Instantiate(ab.LoadAllAssets<GameObject>()[0]) as GameObject;
                                        CameraController cam = null;
                                        // An existing CameraController and ModelFocus on the main
                                        // camera are reused, and a component is added only when it
                                        // is missing. This keeps components from stacking when the
                                        // screen is opened again.
                                        cam = Camera.main.GetComponent<CameraController>();
                                        if (cam == null)
                                        {
                                            cam = Camera.main.gameObject.AddComponent<CameraController>();
                                        }
                                        ModelFocus Focus = null;
                                        if (cam.GetComponent<ModelFocus>() != null)
                                        {
                                            Focus = cam.GetComponent<ModelFocus>();
                                        }
                                        else
                                        {
                                            Focus = cam.gameObject.AddComponent<ModelFocus>();
                                        }
                                        Focus.FocusOn(clone.transform);

                                        cam.Init(clone.transform);
                                        // Each load appends another handler with +=. Whenever the
                                        // controller invokes action, the reset flag is cleared.
                                        cam.action += () =>
                                        {
                                            cam.reset = false;
                                        };

                                        // On the bundle path this is Reset's only listener. It
                                        // re-focuses on the clone and raises the camera's reset
                                        // flag.
                                        Reset.onClick.AddListener(() =>
                                        {
                                            Focus.FocusOn(clone.transform);
                                            cam.reset = true;
                                        });
                                    },
                                    (float progress) =>
                                    {
                                        ProgressSlider.value = progress;
                                        // The slider follows load progress and is hidden once
                                        // progress reaches 1.
                                        if (progress>=1)
                                        {
                                            ProgressSlider.gameObject.SetActive(false);
                                        }

                                    }
                                );
                        }
                    },
                    null
                );
        }
        #endregion
        protected override void OnEnable()
        {
            base.OnEnable();
            Transform camGroup = GameObject.Find("CameraGroup").transform;
            // The skybox is reapplied on every enable, because Back switches this camera to
            // SolidColor.
            camGroup.transform.GetChild(0).GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
            if (clone!=null)
            {
                clone.SetActive(true);
            }
        }
        public override void Show()
        {
            base.Show();
        }
        #region 按钮点击
        private void SetButtonClicks()
        {
            White.onClick.AddListener(() =>
            {
                Debug.LogError("White");
                Camera.main.backgroundColor = Color.white;
            });

            Default.onClick.AddListener(() =>
            {
                Debug.LogError("Default");
                Camera.main.backgroundColor = RabbitUtility.ThemeColor;
            });
            Reset.onClick.AddListener(() =>
            {
                Debug.LogError("Reset");
                // A clone whose name contains "_ToModel" has its first child moved to local (0,
                // -4, 0) rather than moving the root. If it has no child, GetChild throws and the
                // root is returned to bornPostion.
                if (clone.name.Contains("_ToModel"))
                {
                    try
                    {

                        clone.transform.GetChild(0).localPosition = new Vector3(0, -4, 0);
                    }
                    catch (Exception)
                    {
                       
                        clone.transform.localPosition = bornPostion;
                    } 
                }
                else
                {
                    clone.transform.localPosition = bornPostion;
                }
              
            });

            
        }
        #endregion
        public override void Back()
        {
            base.Back();
            if (clone!=null)
            {
                // DestroyImmediate removes the clone and light at once, before the camera group is
                // switched back.
                GameObject.DestroyImmediate(clone);
            }
            if (light1!=null)
            {
                GameObject.DestroyImmediate(light1);
            }
            // This reverses Initialize: the second camera goes on, and the first is set to
            // SolidColor and turned off. If there is no second child, GetChild(1) throws first, so
            // the catch still sets the clear flags.
            try
            {
                GameObject.Find("CameraGroup").transform.GetChild(1).gameObject.SetActive(true);
                GameObject.Find("CameraGroup").transform.GetChild(0).gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
                GameObject.Find("CameraGroup").transform.GetChild(0).gameObject.SetActive(false);
            }
            catch (Exception)
            {
                GameObject.Find("CameraGroup").transform.GetChild(0).gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
            }
          

            if (GameObject.Find("Clones") != null)
                GameObject.Find("Clones").gameObject.SetActive(true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (clone!=null)
            {
                clone.SetActive(false);
            }
            
            try
            {
                // A missing "Clones" object makes this throw a NullReferenceException, which the
                // empty catch discards.
                GameObject.Find("Clones").gameObject.SetActive(true);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }

}
