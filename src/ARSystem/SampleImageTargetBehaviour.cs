/*
 * Drives an EasyAR image target: on detection it either opens a model view for the target name or
 * instantiates the prefab of that name under the target, and every frame it holds the target at
 * its last accepted pose. Init must supply the HelloARTarget before any found or lost event, since
 * both handlers read ar_Target.scan.type. That flag picks a freely manipulated model, which is
 * destroyed on loss, or a fixed one that stays. Recognised text is logged and passed to textback.
 */
using EasyAR;
using BralaDor;
using RabbitSQLite;
using ObvaZa;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace ARSystem
{
	public class SampleImageTargetBehaviour : ImageTargetBehaviour
	{
		public UnityAction callBack;
		public UnityAction lost;
		private GameObject obj; //控制的对象和章击的对象
		private GameObject curObj;
		/// <summary>
		/// Last accepted world position and normalised angles. They start at zero, so the first
		/// frame far from the origin is accepted.
		/// </summary>
		private float lastX;
		private float lastY;
		private float lastZ;
		private float lastRX;
		private float lastRY;
		private float lastRZ;
		public HelloARTarget ar_Target;
		public Transform parent;
		public Action<string> textback;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Init(HelloARTarget hello)
		{
			ar_Target = hello;
		}

		protected override void Update()
		{
			base.Update();
			// Angles above 270 become negative (350 gives -10), so small tilts on either side of
			// zero compare closely; values from 0 to 270 are kept.
			float x = 0;
			x = this.transform.localEulerAngles.x;
			if (x >= 360)
			{
				x -= 360;
			}
			if (x <= -360)
			{
				x += 360;
			}
			if (x > 270 && (360 - x) >= 0)
			{
				x = -(360 - x);
			}

			float y = 0;
			y = this.transform.localEulerAngles.y;
			if (y >= 360)
			{
				y -= 360;
			}
			if (y <= -360)
			{
				y += 360;
			}
			if (y > 270 && (360 - y) >= 0)
			{
				y = -(360 - y);
			}
			float z = 0;
			z = this.transform.localEulerAngles.z;
			if (z >= 360)
			{
				z -= 360;
			}
			if (z <= -360)
			{
				z += 360;
			}
			if (z > 270 && (360 - z) >= 0)
			{
				z = -(360 - z);
			}
			// Since && binds before ||, a move is accepted when any axis shifted by more than
			// 0.18, which already implies the 0.1 test. A turn is accepted only when all three
			// angles changed by more than 6 degrees and at least one by more than 10. Example: x
			// going from 1.00 to 1.15 is rejected.
			if ((Mathf.Abs(this.transform.position.x - lastX) > 0.1 ||
				Mathf.Abs(this.transform.position.y - lastY) > 0.1 ||
				Mathf.Abs(this.transform.position.z - lastZ) > 0.1) &&
				(Mathf.Abs(this.transform.position.x - lastX) > 0.18 ||
				Mathf.Abs(this.transform.position.y - lastY) > 0.18 ||
				Mathf.Abs(this.transform.position.z - lastZ) > 0.18) ||
				Mathf.Abs(x - lastRX) > 6 &&
				Mathf.Abs(y - lastRY) > 6 &&
				Mathf.Abs(z - lastRZ) > 6 &&
				(Mathf.Abs(x - lastRX) > 10 ||
				Mathf.Abs(y - lastRY) > 10 ||
				Mathf.Abs(z - lastRZ) > 10))
			{
				lastX = this.transform.position.x;
				lastY = this.transform.position.y;
				lastZ = this.transform.position.z;
				lastRX = x;
				lastRY = y;
				lastRZ = z;
				this.transform.rotation = Quaternion.Euler(lastRX, lastRY, lastRZ);
				this.transform.position = new Vector3(lastX, lastY, lastZ);
			}
			else
			{
				// Rejected changes are undone by restoring the last accepted pose, which filters
				// out small tracking jitter.
				this.transform.rotation = Quaternion.Euler(lastRX, lastRY, lastRZ);
				this.transform.position = new Vector3(lastX, lastY, lastZ);
			}
		}

		protected override void OnTextMessage(ARCameraBaseBehaviour arg1, string text)
		{
			base.OnTextMessage(arg1, text);
			Debug.Log("got text: " + text);
			if (textback != null)
			{
				textback(text);
			}
		}



		protected override void OnTargetLost(TargetAbstractBehaviour behaviour)
		{
			// Only the target named Stair reports its loss through lost.
			if (Target.Name == "Stair" && lost != null)
			{
				lost();
			}
            if (ar_Target.scan.type)
            {
                Destroy(curObj);
            }
		}

		protected override void OnTargetFound(TargetAbstractBehaviour behaviour)
		{
			// Names containing _ToModel spawn nothing; a single ModelData carrying the name goes
			// to ToModelView instead.
			if (Target.Name.Contains("_ToModel"))
            {
				ModelData data = new ModelData();
                data.name = Target.Name;
                DataModel wrapper = new DataModel();
                wrapper.AddData(data);
                Controller.Call<Page>().ToModelView(ViewWrapper.curView, wrapper);
            }
            else
            {
				ValueController.Ins.model = CameraModel.AR;
                parent = this.transform;
                BralaDor.UnityUtility.Clear(parent, true);
                // Every other target needs a prefab with its exact name under
                // Resources/Models/Prefabs.
                obj = Instantiate(Resources.Load("Models/Prefabs/" + Target.Name) as GameObject);
                obj.name = Target.Name;
                Debug.Log("Created" + Target.Name);
                if (ar_Target.scan.type)
                {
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
                    // Fixed mode rolls this transform 180 degrees about z and resets it to the
                    // world origin at unit scale.
                    obj.transform.parent.localEulerAngles = new Vector3(0, 0, 180);

                    obj.transform.localEulerAngles = Vector3.zero;
                    obj.transform.localScale = Vector3.one;
                    parent.gameObject.transform.position = Vector3.zero;
                    parent.gameObject.transform.localScale = Vector3.one;
                    curObj = obj;
                }
                obj.SetActive(true);
                obj.transform.localPosition = Vector3.zero;
            }
		}

		/// <summary>
		/// Returns the first GameObject of a bundle cached as ARModels/&lt;lower-case
		/// name&gt;.model under persistentDataPath, downloading and writing the file first when it
		/// is missing. A null action skips even the download, and File.WriteAllBytes needs the
		/// ARModels folder to exist already.
		/// </summary>
		private void LoadModelFromNet(UnityAction<GameObject> action = null)
		{
			string url = "http://cloud.example/platform/storage/walkclass/assetbundle/AndroidModels/" + Target.Name.ToLower() + ".models";
			string localpath = string.Format("{0}/ARModels/{1}.model", Application.persistentDataPath, Target.Name.ToLower());
			if (File.Exists(localpath))
			{
				if (action != null)
				{
					AssetBundle assetBundle = AssetBundle.LoadFromFile(localpath);
					GameObject objName = assetBundle.LoadAllAssets<GameObject>()[0];
					action(objName);
				}
			}
			else
			{
				if (action != null)
				{
					Require.WebDownLoad(url, (bytes) =>
					{
						File.WriteAllBytes(localpath, bytes);
						AssetBundle ab = AssetBundle.LoadFromFile(localpath);
						GameObject go = ab.LoadAllAssets<GameObject>()[0];
						action(go);
						Debug.Log(go);
					});
				}
			}
		}
	}
}
