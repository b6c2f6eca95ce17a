/*
 * Runs a TCP listener on the loopback address and port that answers local clients with the
 * logged-in credentials. Start creates the listener and begins an asynchronous accept loop. Each
 * accepted socket is kept in listClient and gets its own buffer and receive loop. When a client
 * sends the text 101, it gets back an encrypted reply carrying GameState.sUserName and sPassword.
 * OnDisable shuts down the clients and the listener.
 */
using BelnoTia.Common.DEncrypt;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class SocketService : MonoSingleton<SocketService>
{
    private const int BUFFER_SIZE = 512;
    public int port = 19225;
    private Socket serverSocket;
    //存储客户端的列表
    private List<Socket> listClient;
    byte[] buffer;

    // Use this for initialization
    void Start()
    {
        listClient = new List<Socket>();
        buffer = new byte[BUFFER_SIZE];
        Init();
        Accept();
    }

    /// <summary>
    /// 创建网络通讯协议及终结点,并监听
    /// </summary>
    void Init()
    {
        try
        {
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.1"), port));
            serverSocket.Listen(10);
            Debug.Log("服务启动");
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
            Debug.Log("服务创建失败");
        }
    }

    /// <summary>
    /// 接受客户端的连接请求
    /// </summary>
    void Accept()
    {
        try
        {
            // If Init failed, serverSocket is null, and the resulting exception is only logged, so
            // no accept loop runs.
            serverSocket.BeginAccept(new AsyncCallback(Accept_Callback), serverSocket);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    void Accept_Callback(IAsyncResult ar)
    {
        // This runs on a thread-pool thread rather than Unity's main thread. The local
        // serverSocket here is the accepted client socket, not the listener. Accept is called
        // again after each connection to keep the loop going.
        Socket serverSocket = this.serverSocket.EndAccept(ar);
        print(serverSocket.LocalEndPoint + " Connected");
        if (!listClient.Contains(serverSocket))
        {
            listClient.Add(serverSocket);
            try
            {
                // Each client gets its own buffer, which the lambda captures, so concurrent
                // clients never share received bytes.
                byte[] buffer = new byte[BUFFER_SIZE];
                serverSocket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ar => Receive_Callback(ar, buffer)), serverSocket);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        Accept();
    }

    void Receive_Callback(IAsyncResult ar, byte[] buffer)
    {
        Socket serverSocket = (Socket)ar.AsyncState;
        int num = serverSocket.EndReceive(ar);
        if (num > 0)
        {
            // Each read of up to 512 bytes is handled on its own, without joining it to earlier
            // reads. For example, "101\r\n" trims to "101" and matches, while any other text is
            // ignored and receiving continues.
            string str = Encoding.ASCII.GetString(buffer, 0, num).Replace('\0', ' ').Trim();
            if (!string.IsNullOrEmpty(str))
            {
                int id;
                if (int.TryParse(str, out id) && id == 101)
                {
                    // Before encryption the reply reads "101#" plus the user name plus "#" plus
                    // the password.
                    Send(serverSocket, AesManagedHelper.EncryptAES3D(str + "#" + GameState.sUserName + "#" + GameState.sPassword));
                }
            }
            try
            {
                serverSocket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(next => Receive_Callback(next, buffer)), serverSocket);
            }
            catch (Exception ex)
            {
                print(ex.Message);
            }

        }
        else
        {
            //客户端主动终端时,判断接受的字节数
            Debug.Log("断开连接");
            // A read of zero bytes means the client closed its side, so the socket is dropped from
            // the list and closed.
            listClient.Remove(serverSocket);
            serverSocket.Close();
        }
    }

    public void Send(Socket socketClient, string message)
    {
        string mmm = AesManagedHelper.DecryptAES3D(message);
        // The encrypted text is sent as ASCII bytes, only while the socket reports Connected. Send
        // errors are printed and otherwise ignored.
        byte[] data = Encoding.ASCII.GetBytes(message);
        if (socketClient.Connected)
        {
            try
            {
                socketClient.Send(data, data.Length, SocketFlags.None);
            }
            catch (Exception ex)
            {
                print(ex.Message);
            }
        }

    }

    private void OnDisable()
    {
        try
        {
            // The first exception ends this block, so any remaining clients and the listener are
            // then left open.
            foreach (var item in listClient)
            {
                item.Shutdown(SocketShutdown.Both);
                item.Close();
            }
            serverSocket.Close();
        }
        catch (Exception ex)
        {
            print(ex.Message);
        }
    }

    private void OnDestroy()
    {
    }
}
