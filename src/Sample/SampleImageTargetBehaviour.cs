/*
 * Extends the EasyAR image-target behaviour to spawn a prefab named after the recognised target
 * and to steady its pose. Awake subscribes to the found, lost, load, unload and camera text
 * events. Init must supply the HelloARTarget, whose scan.type chooses where the model goes:
 * attached to the tracked target with gesture and drag components, or placed under the fixed
 * parent. Update pins the transform to a stored pose and moves that pose only when position or
 * rotation change past set thresholds. Targets whose name contains _ToModel open a model page
 * instead of spawning.
 */
namespace Sample
{
    using System;
    using BralaDor;
    using ObvaZa;
    using UnityEngine;
    using UnityEngine.Events;
    using EasyAR;

    public class SampleImageTargetBehaviour : ImageTargetBehaviour
    {
        public UnityAction callBack;
        public UnityAction lost;
        /// <summary>
        /// obj is the most recently spawned prefab, and curObj is the object OnTargetLost destroys
        /// in scan mode.
        /// </summary>
        GameObject obj;
        GameObject curObj;
        /// <summary>
        /// Last accepted pose; Update writes these back to the transform every frame.
        /// </summary>
        float lastX;
        float lastY;
        float lastZ;
        float lastRX;
        float lastRY;
        float lastRZ;
        public HelloARTarget ar_Target;
        public Transform parent;
        public Action<string> textback;

        protected override void Awake()
        {
            base.Awake();
            EasyARBehaviour material = UnityEngine.Object.FindObjectOfType<EasyARBehaviour>();
            base.TargetFound += new Action<TargetAbstractBehaviour>(this.OnTargetFound);
            base.TargetLost += new Action<TargetAbstractBehaviour>(this.OnTargetLost);
            base.TargetLoad += new Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool>(this.OnTargetLoad);
            base.TargetUnload += new Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool>(this.OnTargetUnload);
            // Subscribes to the first AR camera's text messages, which are forwarded to textback.
            ARBuilder.Instance.ARCameraBehaviours[0].TextMessage += new Action<ARCameraBaseBehaviour, string>(OnTextMessage);
        }

		static UnityAction<byte[]> afs;

		public void Init(HelloARTarget hello)
		{
			ar_Target = hello;
		}

        protected override void Update()
        {
            base.Update();

			// Folds each Euler angle from Unity's 0–360 range into -90..270, so 350 becomes -10
			// and small tilts on either side of zero compare without a 360 jump.
			float lastTmpRX = 0f;
			lastTmpRX = transform.localEulerAngles.x;
			if (lastTmpRX >= 360)
			{
				lastTmpRX -= 360;
			}
			if (lastTmpRX <= -360)
			{
				lastTmpRX += 360;
			}
			if (lastTmpRX > 270 && 360 - lastTmpRX >= 0)
			{
				lastTmpRX = -(360 - lastTmpRX);
			}

			float lastTmpRY = 0f;
			lastTmpRY = transform.localEulerAngles.y;
			if (lastTmpRY >= 360)
			{
				lastTmpRY -= 360;
			}
			if (lastTmpRY <= -360)
			{
				lastTmpRY += 360;
			}
			if (lastTmpRY > 270 && 360 - lastTmpRY >= 0)
			{
				lastTmpRY = -(360 - lastTmpRY);
			}

			float lastTmpRZ = 0f;
			lastTmpRZ = transform.localEulerAngles.z;
			if (lastTmpRZ >= 360)
			{
				lastTmpRZ -= 360;
			}
			if (lastTmpRZ <= -360)
			{
				lastTmpRZ += 360;
			}
			if (lastTmpRZ > 270 && 360 - lastTmpRZ >= 0)
			{
				lastTmpRZ = -(360 - lastTmpRZ);
			}

			// Because && binds tighter than ||, this reads as (an axis moved over 0.1 and an axis
			// moved over 0.18) or (all three angles changed over 6 and one changed over 10); a
			// 0.15 move fails and a 0.2 move passes, while angle changes of 7, 7, 7 fail and 7, 7,
			// 11 pass.
			if (
				(Mathf.Abs(transform.position.x - lastX) > 0.1 ||
				Mathf.Abs(transform.position.y - lastY) > 0.1 ||
				Mathf.Abs(transform.position.z - lastZ) > 0.1) && (
				Mathf.Abs(transform.position.x - lastX) > 0.18 ||
				Mathf.Abs(transform.position.y - lastY) > 0.18 ||
				Mathf.Abs(transform.position.z - lastZ) > 0.18) ||
				(Mathf.Abs(lastTmpRX - lastRX) > 6 &&
				Mathf.Abs(lastTmpRY - lastRY) > 6 &&
				Mathf.Abs(lastTmpRZ - lastRZ) > 6) && (
				Mathf.Abs(lastTmpRX - lastRX) > 10 ||
				Mathf.Abs(lastTmpRY - lastRY) > 10 ||
				Mathf.Abs(lastTmpRZ - lastRZ) > 10))
			{
				lastX = transform.position.x;
				lastY = transform.position.y;
				lastZ = transform.position.z;
				lastRX = lastTmpRX;
				lastRY = lastTmpRY;
				lastRZ = lastTmpRZ;
				// Both branches leave the transform at the stored pose, so tracker motion below
				// the thresholds is overwritten each frame.
				transform.rotation = Quaternion.Euler(lastRX, lastRY, lastRZ);
				transform.position = new Vector3(lastX, lastY, lastZ);
			}
			else
			{
				transform.rotation = Quaternion.Euler(lastRX, lastRY, lastRZ);
				transform.position = new Vector3(lastX, lastY, lastZ);
			}
        }

        private void OnTargetFound(ARCameraBaseBehaviour arcameraBehaviour, TargetAbstractBehaviour targetBehaviour, Target target)
        {
            UnityEngine.Debug.Log(" Found: " + target.Id);
			// Forwards to the one-argument overload, which does the spawning.
			OnTargetFound(targetBehaviour);
        }

        private void OnTargetLost(ARCameraBaseBehaviour arcameraBehaviour, TargetAbstractBehaviour targetBehaviour, Target target)
        {
            UnityEngine.Debug.Log(" Lost: " + target.Id);
			OnTargetLost(targetBehaviour);
        }

        private void OnTargetLoad(ImageTargetBaseBehaviour targetBehaviour, ImageTrackerBaseBehaviour trackerBehaviour, bool status)
        {
        }

        private void OnTargetUnload(ImageTargetBaseBehaviour targetBehaviour, ImageTrackerBaseBehaviour trackerBehaviour, bool status)
        {
        }

        private void OnTextMessage(ARCameraBaseBehaviour arcameraBehaviour, string text)
        {
            UnityEngine.Debug.Log("got text: " + text);
            if (textback != null)
                textback(text);
        }

        void OnTargetLost(TargetAbstractBehaviour behaviour)
        {
            // The lost callback fires only for the target named Stair.
            if (Target.Name == "Stair")
            {
                if (lost != null)
                {
                    lost();
                }
            }

            // ar_Target must already be set through Init; in scan mode the model was parented to
            // the target and is destroyed when tracking ends.
            if (ar_Target.scan.type)
            {
                Destroy(curObj);
            }
        }

        void OnTargetFound(TargetAbstractBehaviour behaviour)
        {
			// A name containing _ToModel builds a one-item DataModel and opens the model view,
			// skipping prefab creation.
			if (Target.Name.Contains("_ToModel")){
				ModelData data = new ModelData();
				data.name = Target.Name;
				DataModel model = new DataModel();
				model.AddData(data);
				Controller.Call<Page>().ToModelView(ViewWrapper.curView,model);
				return;
			}

			    ValueController.Ins.model = CameraModel.AR;
				UnityUtility.Clear(parent, true);

				// Loads the prefab from Resources/Models/Prefabs by the exact target name; if no
				// prefab has that name, Load returns null and Instantiate throws.
				obj = Instantiate(Resources.Load<GameObject>("Models/Prefabs/" + Target.Name)) as GameObject;
				obj.name = Target.Name;

            Debug.Log("Created" + Target.Name);

            if (ar_Target.scan.type  )
            {
                // Scan mode parents the model to the tracked target so it follows the target's
                // pose, and adds free rotation and dragging.
                obj.transform.parent = behaviour.gameObject.transform;
                curObj = obj;


                Gesture gesture = obj.AddComponent<Gesture>();
                gesture.space = Space.World;

                gesture.isFreeRoate = ar_Target.scan.type;
                obj.AddComponent<Drag>();

            }
            else
            {
				obj.transform.parent = parent;
				// Otherwise the model sits under parent, which is rotated 180 degrees about Z,
				// moved to the world origin and set to unit scale.
				obj.transform.parent.localEulerAngles = new Vector3(0f,0f,180f);
				obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localScale = Vector3.one;
				parent.gameObject.transform.position = Vector3.zero;
				parent.gameObject.transform.localScale = Vector3.one;
				curObj = obj;
            }
			
            obj.SetActive(true);
            // Runs after either branch, so the model is centred on its new parent.
            obj.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Downloads an asset bundle named after the lowercased target into a single file under
        /// persistentDataPath and adds its first GameObject under ViewWrapper.Views; if that file
        /// already exists, it returns without loading anything.
        /// </summary>
        void LoadModelFromNet()
        {
            string link = "http://assets.example/platform/storage/walkclass/assetbundle/AndroidModels/" + Target.Name.ToLower() + ".models";
            string filePath = Application.persistentDataPath + "/Models";
            if (System.IO.File.Exists(filePath))
                return;
            Require.WebDownLoad(link,
                (bytes) =>
                {
                    string path = (Application.persistentDataPath + "/Models");

                    System.IO.File.WriteAllBytes(path, bytes);
                    var assetBundle = AssetBundle.LoadFromFile(path);
                    var go = assetBundle.LoadAllAssets<GameObject>()[0];
                    Debug.Log(go);
                    RabbitUtility.AddChild(ViewWrapper.Views, go);
                }, null);
        }
    }
}
