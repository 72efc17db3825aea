using UnityEngine;

namespace EasyAR
{
	/// <summary>
	/// QRCodeScanner.
	/// </summary>
	public class QRCodeScannerBehaviour : QRCodeScannerBaseBehaviour
	{
	}
}
