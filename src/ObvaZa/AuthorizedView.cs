/*
 * Shows the running device's name, model, unique identifier, operating system and type, plus the
 * cookie header currently held by Request, as text filled once in Initialize.
 */
using BralaDor;
using RabbitSQLite;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa {
    public class AuthorizedView : ScrollView ,IAutomationField{

        [ViewField]
        private Text deviceName;

        [ViewField]
        private Text deviceModel;

        [ViewField]
        private Text deviceUniqueIdentifier;

        [ViewField]
        private Text operatingSystem;

        [ViewField]
        private Text deviceType;

        [ViewField]
        private Text Cookie;

        public AuthorizedView(string name) : base(name) {
            TitleName = "授权设备";
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            deviceName.text = SystemInfo.deviceName;
            deviceModel.text = SystemInfo.deviceModel;
            deviceUniqueIdentifier.text = SystemInfo.deviceUniqueIdentifier;
            operatingSystem.text = SystemInfo.operatingSystem;
            // Reflects the cookie state at the moment the page is built; it is not refreshed
            // later.
            Cookie.text = Request.GetCookieHeader();

            // Maps Unity's device type to a Chinese label. The checks are independent, and the one
            // matching value sets the text.
            if (SystemInfo.deviceType == DeviceType.Unknown) {
                deviceType.text = "未知";
            }
            if (SystemInfo.deviceType == DeviceType.Handheld) {
                deviceType.text = "手机";
            }
            if (SystemInfo.deviceType == DeviceType.Desktop) {
                deviceType.text = "电脑";
            }
            if (SystemInfo.deviceType == DeviceType.Console) {
                deviceType.text = "控制台";
            }
        }
    }
}
