/*
 * On start, initialises ThreadUtility, downloads an asset bundle, runs its bytes through Xor and
 * instantiates the first GameObject the bundle contains.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa
{
    public class ModelTest : MonoBehaviour
    {
        private static readonly byte[] x = new byte[]
        {
    0x00, // key placeholder
    0x00,
    0x00,
    0x00
        };

        private static UnityAction<byte[]> agb;

        void Start()
        {
            ThreadUtility.Init();
            Require.WebDownLoad("http://cloud.example/upload/733870afd2007f8412c66d45f1bb6efc.rta", (data) => {
                var bytes = data;

                AssetBundle assetBundle = AssetBundle.LoadFromMemory(Xor(bytes));
                GameObject objName = assetBundle.LoadAllAssets<GameObject>()[0];
                var go = GameObject.Instantiate(objName);
            });
        }

        void Update()
        {

        }

        //xor加解密
        public static byte[] Xor(byte[] buffer)
        {
            // XORs each byte with the key byte at index i modulo the key length. The work is done
            // in place, so the caller's array is changed and returned, and applying it twice
            // restores the input.
            var r = x.Length;
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)(buffer[i] ^ x[i % r]);
            }
            return buffer;
        }
    }
}
