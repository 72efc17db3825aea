/*
 * Shows one chosen subject in a list and tells its owner when it is removed. Initialize takes the
 * task, layer, layer tree and percentage data from the DataModel, shows the layer's name and asks
 * the server for type info asynchronously. Deleting destroys the item, then reports the removal
 * through callback and finally through Delete so the parent can drop it.
 */
using System.Collections.Generic;
using RabbitSQLite;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class SelectSubjectItem : ViewItem, IAutomationField
    {
		#region 控件
		[ViewField]
		private Button SubjectDelete;

		[ViewField]
		private Button SubjectSelect;

		[ViewField]
		private Dropdown Subject;

		[ViewField]
		private Text SubjectLabel;
		#endregion

		private Dictionary<int, List<TopicInfo>> dicTopic;

		public UnityAction<LayerTree, List<int>, bool> callback; // 下层课程改变

		public UnityAction Delete; // 删除回调

		private LayerTree layerTree; // 课程大纲

		private LayerTree[] _layertree;

		private List < int > selectedLorePoints; // 知识点

		public string itemName;

		HashSet<string> name0 = new HashSet<string>();


		public SelectSubjectItem(DataModel data)
		{
			this.data = data;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);
			// Each GetData call pulls one object of that type from the DataModel passed to the
			// constructor.
			var taskInfo = data.GetData<TaskInfo>();
			var layer = data.GetData<Layer>();
			layerTree = data.GetData<LayerTree>();
			var percentageInfo = data.GetData<PercentageInfo>();

			// The reply arrives later and only fills _layertree; nothing here waits for it.
			Controller.Call<Routes>().GetTypeInfo((_layertree) =>
			{
				this._layertree = _layertree;
			}, null);

			itemName = layer.name;
			SubjectLabel.text = layer.name;

			SubjectSelect.onClick.AddListener(() =>
			{
				Debug.LogError(layerTree.name1);
			});

			SubjectDelete.onClick.AddListener(() =>
			{
				Destroy();
			});
		}

		/// <summary>
		/// Linear search of the layer's children by id; it returns false for an empty list.
		/// </summary>
		private bool IsHaveLayer(Layer layer, int id)
		{
			foreach (var item in layer.lst)
			{
				if (item.id == id)
				{
					return true;
				}
			}
			return false;
		}

		public override void Destroy()
		{

			base.Destroy();
			if (callback != null)
			{
				// The trailing true tells the listener this call reports a removal.
				callback(layerTree, selectedLorePoints, true);
			}
			else
			{
				Debug.LogError("ErrorCallBack");
			}

			// 从父亲控制器中删除
			if (Delete != null)
			{
				Delete();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

		}


	}
}
