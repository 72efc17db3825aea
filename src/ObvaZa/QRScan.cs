/*
 * Runs a QR scan view: Initialize subscribes to the decoder's result event and starts the device
 * camera, and qrScanFinished routes each decoded text. Recognised links close the view and are
 * handled after the back navigation finishes, through the caller's one-shot callback or the
 * free-scan handler. One fixed article link opens the built-in browser, and any other text goes
 * straight to the free-scan handler.
 */
using System;
using UnityEngine;
using BralaDor;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
	/// <summary>
	/// 二维码扫描
	/// </summary>
	public class QRScan : ViewItem, IAutomationField
	{
		#region 视图
		[ViewField]
		private Text Label;

		[ViewField]
		private RectTransform ScanMask;

		[ViewField]
		private Toggle LightToggle;
		#endregion

		/// <summary>
		/// Set by the opener to receive the scanned text; it is cleared after one use.
		/// </summary>
		public UnityAction<string> callback; // 作用 : QRScan

		private QRCodeDecode QRController; // 二维码计算

		private GameObject EsayAR; // 相机

		private QRView parentView; // 父亲页面

		public QRScan(View parentView, DataModel data = null)
		{
			this.parentView = parentView as QRView;
			this.data = data;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);
			ahp.gameObject.SetActive(true);
			QRController = ahp.GetComponent<QRCodeDecode>();
			QRController.QRScanCallBack += qrScanFinished;
			QRController.deviceCamera.OnRead += () =>
			{
			};
			QRController.deviceCamera.Play();
		}

		/// <summary>
		/// 二维码扫描完成
		/// </summary>
		/// <param name="dataText"></param>
		private void qrScanFinished(string dataText)
		{
			Debug.Log(dataText);
			// While a callback is set, the fixed article link also takes this branch, so a caller
			// waiting for a scan receives it instead of the browser opening.
			if (RegexUtility.IsInternetURL(dataText) && (callback != null || dataText != Config.config.ServerUrl + "platform/lorelib/article/38"))
			{
				Debug.Log("QRScan:" + dataText);
				if (dataText.Contains("http://www.scanhost.example/") || dataText.Contains(Config.config.ServerUrl))
				{
					// Handling is deferred to onBacked so it runs after the back click below has
					// closed this view.
					parentView.onBacked += (view) =>
					{
						if (callback != null) // 展示二维码
						{
							callback(dataText);
							// Clearing the callback keeps a later scan from reaching the same
							// caller twice.
							callback = null;
							Debug.Log("QRScan_callbackEnter");
						}
						else // 从我的消息里面扫码的
						{
							FreeScan(dataText);
							Debug.Log("QRScan_FreeScan");
						}
					};
					ViewWrapper.Title.BackClick();
				}
				else
				{
					ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
					ViewWrapper.Title.BackClick();
				}
			}
			else if (dataText == Config.config.ServerUrl + "platform/lorelib/article/38")
			{
				NormalData normalData = new NormalData();
				normalData.artID = 38;
				normalData.url = dataText;
				Controller.Call<Page>().ToShowWebView(ViewWrapper.curView, DataModel.CreateDatas(normalData)); // 内置浏览器模式
			}
			else
			{
				Controller.Call<PublicController>().FreeScan(dataText);
			}
		}

		public void FreeScan(string value)
		{
			Debug.Log("QRScan_FreeScan_Enter");
			Controller.Call<PublicController>().FreeScan(value);
		}

		public override void Destroy()
		{
			// Decoding is stopped before the base teardown, while QRController is still reachable.
			StopQRScene();
			if (EsayAR != null)
			{
				GameObject.DestroyImmediate(EsayAR);
			}
			base.Destroy();
		}

		public void Reset()
		{
			// QRController is assigned only in Initialize, so these guards cover calls made before
			// it runs.
			if (QRController != null)
			{
				QRController.Reset();
			}
		}

		public void StopQRScene()
		{
			if (QRController != null)
			{
				QRController.StopWork();
			}
		}
	}

}
