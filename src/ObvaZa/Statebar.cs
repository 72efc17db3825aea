/*
 * Fills a phone-style status bar with the time, battery level and network type. Initialize moves
 * the side groups on iPhone X models and hooks the battery slider to its percentage text. It then
 * runs UpdateBarData once and hands it to RabbitUtility.LoopTimer so the bar keeps refreshing.
 * Each update sets the time text, the battery slider and its colour, and the network icon.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    /// <summary>
    /// 页面顶部：不同ios型号显示不同
    /// </summary>
    public class StateBar : ViewItem, IAutomationField
    {
        [ViewField]
        private Text time;
        [ViewField]
        private Text batteryPercent;
        [ViewField]
        private Slider battery;
        [ViewField]
        private RectTransform LocalArea;
        [ViewField]
        private RectTransform CarrierData;
        [ViewField]
        private RectTransform NotReachable;
        [ViewField]
        private RectTransform Left;
        [ViewField]
        private RectTransform Right;
        [ViewField]
        private RectTransform Center;

        private SystemInfo unityInfo;
        private NetworkReachability m_network;

        public StateBar(GameObject Item)
        {
            ahp = Item;
            Initialize(Item);
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            if (SystemInfo.deviceName.ToLower() == "iphonex")
            {
                // Both checks apply the same offsets; one matches the device name, the other the
                // model string.
                Left.anchoredPosition = new Vector2(30f, -12f);
                Right.anchoredPosition = new Vector2(-20f, -12f);
            }
            
            if (SystemInfo.deviceModel.ToLower().Contains("iphone10"))
            {
                Left.anchoredPosition = new Vector2(30f, -12f);
                Right.anchoredPosition = new Vector2(-20f, -12f);
            }

           // Added before the first SetBattery, so setting battery.value also writes the percent
           // text.
           battery.onValueChanged.AddListener(OnBatteryChange);

            RabbitUtility.LoopTimer(1, (a) =>
            {
                UpdateBarData();

            });
            // The direct call fills the bar at once instead of leaving it blank until the timer
            // first fires.
            UpdateBarData();
        }

        void UpdateBarData()
        {
            FlushTime();
         
            SetBattery();

            // 网络状态
            CheckNetworkReachability();
        }

        void CheckNetworkReachability()
        {
            // m_network keeps the last state shown, so the icons change only when reachability
            // changes.
            if (m_network == Application.internetReachability)
            {
                return;
            }

            // 先关闭所有
            LocalArea.gameObject.SetActive(false);
            CarrierData.gameObject.SetActive(false);
            NotReachable.gameObject.SetActive(false);

            // Wifi网络
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                LocalArea.gameObject.SetActive(true);
            }

            // 基带网络
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                CarrierData.gameObject.SetActive(true);
            }

            // 无网络
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                NotReachable.gameObject.SetActive(true);
            }

            m_network = Application.internetReachability;
        }

        public void SetBattery()
        {
            // Charging takes precedence over level, so a charging phone at 5% is green. Otherwise
            // a level below 0.1 is red, below 0.2 yellow and anything else white; e.g. 0.15 gives
            // yellow.
            battery.value = SystemInfo.batteryLevel;
            if (SystemInfo.batteryStatus == BatteryStatus.Charging)
            {
                battery.fillRect.GetComponent<Image>().color = Color.green;
            }
            else if (battery.value < 0.1f)
            {
                battery.fillRect.GetComponent<Image>().color = Color.red;
            }
            else if (battery.value < 0.2f)
            {
                battery.fillRect.GetComponent<Image>().color = Color.yellow;
            }
            else
            {
                battery.fillRect.GetComponent<Image>().color = Color.white;
            }
        }


        void OnBatteryChange(float value)
        {
            // The slider value is a fraction, so 0.5 shows as 50%.
            batteryPercent.text = value * 100 + "%";
        }

        void FlushTime()
        {
            System.DateTime now = System.DateTime.Now;
            // An hour below 12 counts as morning and any other hour as afternoon. HH is 24-hour,
            // e.g. 14:05 shows "下午 14:05".
            string tmp_str = (now.Hour < 12) ? "上午" : "下午";
            time.text = tmp_str + " " + now.ToString("HH:mm");
        }
    }
}
