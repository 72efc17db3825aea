using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// A screen or part of one, held as the GameObject built from the prefab named Name. Create
    /// builds it inactive, binds its marked fields and raises onCreate; Show and Hide switch it on
    /// and off, which also runs OnEnable and OnDisable.
    /// </summary>
    public class View : ViewBase
    {
        /// <summary>
        /// The view's GameObject. The marked fields are found below it.
        /// </summary>
        [ViewMainField(false)]
        public GameObject ahp;

        /// <summary>
        /// Prefab name, the type name unless given.
        /// </summary>
        public string Name;

        public DataModel data;

        /// <summary>
        /// Destroyed instead of kept hidden when left.
        /// </summary>
        public bool DontCache;

        /// <summary>
        /// Raised once the object is built and set up.
        /// </summary>
        public UnityAction<View> onCreate;

        /// <summary>
        /// Raised by views when their data has arrived.
        /// </summary>
        public UnityAction onDataLoaded;

        /// <summary>
        /// Raised by views when they are hidden.
        /// </summary>
        public UnityAction<View> onHide;
        public UnityAction<View> onDestroy;

        public View()
        {
            Name = GetType().Name;
        }

        public View(string name)
        {
            Name = name;
        }

        public GameObject gameObject
        {
            get { return ahp; }
            set { ahp = value; }
        }

        public RectTransform rectTransform
        {
            get { return ahp.GetComponent<RectTransform>(); }
        }

        /// <summary>
        /// A component on the view's object.
        /// </summary>
        public T GetComponent<T>()
        {
            return ahp.GetComponent<T>();
        }

        /// <summary>
        /// Builds the object in a later frame, as a bundle load would: the prefab Name from
        /// Resources is instantiated inactive under parent (an object already given is used as it
        /// is), Initialize binds it, then onCreate is raised. Handlers added right after Create
        /// are therefore called.
        /// </summary>
        public override void Create(Transform parent = null)
        {
            RabbitUtility.RunTime.StartCoroutine(Build(parent, null));
        }

        protected IEnumerator Build(Transform parent, UnityAction callback)
        {
            yield return null;
            if (ahp == null)
            {
                ahp = RabbitUtility.AddChild(parent, Resources.Load<GameObject>(Name));
                ahp.name = Name;
                ahp.SetActive(false);
            }
            Initialize(ahp);
            if (onCreate != null)
            {
                onCreate(this);
            }
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Binds the [ViewField], [ViewTreeField] and [ViewMainField] fields to go's children and
        /// forwards go's enable and disable to OnEnable and OnDisable.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            ahp = go;
            ViewFieldAttribute.Bind(this, go);
            var relay = go.GetComponent<Relay>();
            if (relay == null)
            {
                relay = go.AddComponent<Relay>();
            }
            relay.view = this;
        }

        public override void Show()
        {
            ahp.SetActive(true);
        }

        public override void Hide()
        {
            ahp.SetActive(false);
        }

        public override void Destroy()
        {
            if (ahp != null)
            {
                Object.Destroy(ahp);
            }
            if (onDestroy != null)
            {
                onDestroy(this);
            }
        }

        /// <summary>
        /// Runs when the object becomes active.
        /// </summary>
        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Runs when the object becomes inactive.
        /// </summary>
        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Loads the view's light data; views override it and call it when they need it.
        /// </summary>
        public virtual void LoadNormalData()
        {
        }

        /// <summary>
        /// Loads the view's heavy data (movies, models); views override it and call it when they
        /// need it.
        /// </summary>
        public virtual void LoadBigData()
        {
        }

        protected static T Call<T>() where T : Controller
        {
            return Controller.Call<T>();
        }

        /// <summary>
        /// Added to a view's GameObject; passes Unity's enable and disable on to the view.
        /// </summary>
        public class Relay : MonoBehaviour
        {
            public View view;

            void OnEnable()
            {
                if (view != null)
                {
                    view.OnEnable();
                }
            }

            void OnDisable()
            {
                if (view != null)
                {
                    view.OnDisable();
                }
            }
        }
    }
}
