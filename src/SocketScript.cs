/*
 * Button handler that opens a TCP connection to a fixed local port, logs one received message,
 * sends a short UTF-8 reply and disconnects.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class SocketScript : MonoBehaviour
{

    private Socket tcpSocket;

    public Socket Ins
    {
        get
        {
            // Ins creates its socket lazily, but OnBtnConnect always replaces the field with a new
            // socket.
            if (tcpSocket != null)
                return tcpSocket;
            tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            return tcpSocket;
        }
    }
    //连接服务器按钮
    public void OnBtnConnect()
    {
        tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        tcpSocket.EnableBroadcast = true;
        //向服务器发送连接请求
        tcpSocket.Connect(IPAddress.Parse("127.0.0.1"), 6000);

        Debug.Log("连接服务器");
        // Receive blocks until data arrives and reads at most 1024 bytes; only the received length
        // is decoded.
        byte[] data = new byte[1024];
        //接受从服务器来的数据
        int length = tcpSocket.Receive(data);
        Debug.Log(Encoding.UTF8.GetString(data, 0, length));

        tcpSocket.Send(Encoding.UTF8.GetBytes("我连上了么？"));

        //关闭Socket
        tcpSocket.Disconnect(true);
    }
}
