// Stand-in for the NamedPipeWrapper library (not served by the NuGet registry here). It holds
// only what UpdateTools calls: a client for one named pipe on this machine whose PushMessage
// connects to the pipe and writes the message with the BinaryFormatter.
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

namespace NamedPipeWrapper
{
    public class NamedPipeClient<T> where T : class
    {
        private readonly string _pipeName;

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void PushMessage(T message)
        {
            using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
            {
                pipe.Connect(5000);
                new BinaryFormatter().Serialize(pipe, message);
                pipe.Flush();
            }
        }
    }
}
