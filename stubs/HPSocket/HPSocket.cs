// Stand-in for the HPSocket.Net TCP client, which NuGet does not serve here. It holds only the
// members that RlyCtrlFunc uses, over System.Net.Sockets: a real connection whose events are raised
// from a worker thread, as the library raises them from its own threads.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace HPSocket
{
    public enum HandleResult
    {
        Ok,
        Ignore,
    }

    /// <summary>
    /// What the connection was doing when it closed.
    /// </summary>
    public enum SocketOperation
    {
        Close,
        Receive,
    }

    public delegate HandleResult PrepareConnectEventHandler(IClient sender, IntPtr socket);
    public delegate HandleResult ConnectEventHandler(IClient sender);
    public delegate HandleResult ReceiveEventHandler(IClient sender, byte[] data);
    public delegate HandleResult CloseEventHandler(IClient sender, SocketOperation socketOperation, int errorCode);

    public interface IClient
    {
        object Tag { get; set; }
        string Address { get; set; }
        ushort Port { get; set; }
    }
}

namespace HPSocket.Tcp
{
    public interface ITcpClient : IClient
    {
        int SocketBufferSize { get; set; }
        bool Async { get; set; }
        bool HasStarted { get; }
        int ErrorCode { get; }
        string ErrorMessage { get; }
        event PrepareConnectEventHandler OnPrepareConnect;
        event ConnectEventHandler OnConnect;
        event ReceiveEventHandler OnReceive;
        event CloseEventHandler OnClose;
        bool Connect();
        bool Send(byte[] data, int length);
        void Stop();
        Task StopAsync();
        Task WaitAsync();
    }

    public class TcpClient : ITcpClient
    {
        private Socket _socket;
        private TaskCompletionSource<bool> _closed;

        public object Tag { get; set; }
        public string Address { get; set; }
        public ushort Port { get; set; }
        public int SocketBufferSize { get; set; } = 4096;
        /// <summary>
        /// Events always come from the worker thread; the flag is kept for the callers that set it.
        /// </summary>
        public bool Async { get; set; }
        public bool HasStarted { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public event PrepareConnectEventHandler OnPrepareConnect;
        public event ConnectEventHandler OnConnect;
        public event ReceiveEventHandler OnReceive;
        public event CloseEventHandler OnClose;

        /// <summary>
        /// Connects to Address:Port; false, with ErrorCode and ErrorMessage set, when that fails.
        /// Once connected, a worker thread raises OnConnect, OnReceive for each read and OnClose.
        /// </summary>
        public bool Connect()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            OnPrepareConnect?.Invoke(this, socket.Handle);
            try
            {
                socket.Connect(Address, Port);
            }
            catch (SocketException ex)
            {
                socket.Close();
                ErrorCode = ex.ErrorCode;
                ErrorMessage = ex.Message;
                return false;
            }
            _socket = socket;
            TaskCompletionSource<bool> closed = _closed = new TaskCompletionSource<bool>();
            HasStarted = true;
            new Thread(() => Run(socket, closed)) { IsBackground = true }.Start();
            return true;
        }

        private void Run(Socket socket, TaskCompletionSource<bool> closed)
        {
            SocketOperation operation = SocketOperation.Close;
            int error_code = 0;
            try
            {
                OnConnect?.Invoke(this);
                byte[] buffer = new byte[SocketBufferSize];
                int length;
                while ((length = socket.Receive(buffer)) > 0)
                {
                    OnReceive?.Invoke(this, buffer.Take(length).ToArray());
                }
            }
            catch (SocketException ex) when (HasStarted)
            {
                operation = SocketOperation.Receive;
                error_code = ex.ErrorCode;
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
            {
                // Stop was called, or a handler's window is gone.
            }
            HasStarted = false;
            socket.Close();
            try
            {
                OnClose?.Invoke(this, operation, error_code);
            }
            catch (InvalidOperationException)
            {
                // The handler's window is gone: its host is closing.
            }
            closed.TrySetResult(true);
        }

        public bool Send(byte[] data, int length)
        {
            try
            {
                return HasStarted && _socket.Send(data, 0, length, SocketFlags.None) == length;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Shuts the connection down; the worker thread then raises OnClose.
        /// </summary>
        public void Stop()
        {
            if (!HasStarted)
                return;
            HasStarted = false;
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
        }

        public Task StopAsync()
        {
            Stop();
            return WaitAsync();
        }

        /// <summary>
        /// Completes when the connection ends.
        /// </summary>
        public Task WaitAsync()
        {
            return (_socket == null) ? Task.CompletedTask : _closed.Task;
        }
    }
}
