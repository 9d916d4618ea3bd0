// Stand-in for the local mail service that folder 002's pipe agent (Agent.Send) talks to: it
// listens on the agent's pipe name with a .NET NamedPipeServerStream in byte mode (on Unix a
// socket that stubs/Kernel32 connects the agent to) and keeps each message it receives as one
// file, bytes as received, in a folder.
//
// Frames: a 12-byte header of big-endian int32 magic 0xEF01, type and length, then length bytes:
// a big-endian int32 n and n bytes of text or data. Per connection the service greets, answers an
// instance request ("inst: NAME\r\n", type 8) with "inst: NAME: ok" or, for an instance it was not
// started with, "inst: NAME: no" and closes; reads the data frame (type 1), stores its bytes,
// replies, and reads the agent's echo of that reply (type 5) before closing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MailServiceStandIn
{
    public sealed class MailService : IDisposable
    {
        public const string PipeName = "{60D44363-67D1-48ba-96A2-600D04F4F228}";
        const int Magic = 0xEF01;
        const int TypeData = 1, TypeGreeting = 2, TypeEcho = 5, TypeInstance = 8;

        readonly string folder;
        readonly HashSet<string> instances;
        readonly CancellationTokenSource stopListening = new CancellationTokenSource();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly List<Task> conversations = new List<Task>();
        int count;
        Task listening;

        /// <summary>Serves on the agent's pipe, keeping messages in folder; accepts the given
        /// instances (and a message with no instance request).</summary>
        public MailService(string folder, params string[] instances)
        {
            this.folder = Path.GetFullPath(folder);
            this.instances = new HashSet<string>(instances, StringComparer.OrdinalIgnoreCase);
            Directory.CreateDirectory(this.folder);
        }

        public string Folder => folder;

        /// <summary>Reports each conversation's outcome (a stored file, a refusal, an error).</summary>
        public event Action<string> Log;

        /// <summary>Starts listening; returns once the pipe exists.</summary>
        public void Start()
        {
            NamedPipeServerStream first = Listen();
            listening = Task.Run(() => AcceptLoop(first));
        }

        static NamedPipeServerStream Listen() =>
            new NamedPipeServerStream(PipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);

        async Task AcceptLoop(NamedPipeServerStream pipe)
        {
            while (true)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(stopListening.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                // The next instance is made before this one is served, so the pipe stays open.
                NamedPipeServerStream next = Listen();
                lock (conversations)
                {
                    conversations.RemoveAll(t => t.IsCompleted);
                    conversations.Add(ServeAsync(pipe));
                }
                pipe = next;
            }
        }

        async Task ServeAsync(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    string outcome = await ConverseAsync(pipe, stop.Token);
                    Log?.Invoke(outcome);
                }
                catch (Exception e)
                {
                    Log?.Invoke("conversation ended: " + e.Message);
                }
            }
        }

        async Task<string> ConverseAsync(Stream pipe, CancellationToken token)
        {
            await WriteFrameAsync(pipe, TypeGreeting, Encoding.UTF8.GetBytes("mail service ready\r\n"), token);
            (int type, byte[] body) = await ReadFrameAsync(pipe, token);
            if (type == TypeInstance)
            {
                string name = Encoding.UTF8.GetString(body).Trim();
                if (name.StartsWith("inst:", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(5).Trim();
                bool known = instances.Contains(name);
                await WriteFrameAsync(pipe, TypeInstance,
                    Encoding.UTF8.GetBytes("inst: " + name + (known ? ": ok\r\n" : ": no\r\n")), token);
                if (!known)
                    return "refused instance " + name;
                (type, body) = await ReadFrameAsync(pipe, token);
            }
            if (type != TypeData)
                throw new InvalidDataException("expected a data frame, got type " + type);

            string file = Path.Combine(folder,
                DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref count) + ".eml");
            File.WriteAllBytes(file, body);
            await WriteFrameAsync(pipe, TypeData, Encoding.UTF8.GetBytes("data: " + body.Length + " bytes queued\r\n"), token);

            (type, _) = await ReadFrameAsync(pipe, token);
            if (type != TypeEcho)
                throw new InvalidDataException("expected the closing echo, got type " + type);
            return "stored " + file;
        }

        static async Task WriteFrameAsync(Stream pipe, int type, byte[] payload, CancellationToken token)
        {
            byte[] frame = new byte[16 + payload.Length];
            PutInt(frame, 0, Magic);
            PutInt(frame, 4, type);
            PutInt(frame, 8, 4 + payload.Length);
            PutInt(frame, 12, payload.Length);
            payload.CopyTo(frame, 16);
            await pipe.WriteAsync(frame, token);
            await pipe.FlushAsync(token);
        }

        /// <summary>Reads one frame; returns its type and its payload (the body after the inner
        /// length).</summary>
        static async Task<(int, byte[])> ReadFrameAsync(Stream pipe, CancellationToken token)
        {
            byte[] header = new byte[12];
            await pipe.ReadExactlyAsync(header, token);
            if (GetInt(header, 0) != Magic)
                throw new InvalidDataException("bad frame magic");
            int length = GetInt(header, 8);
            if (length < 4)
                throw new InvalidDataException("bad frame length " + length);
            byte[] body = new byte[length];
            await pipe.ReadExactlyAsync(body, token);
            int n = Math.Min(GetInt(body, 0), length - 4);
            return (GetInt(header, 4), body.AsSpan(4, Math.Max(n, 0)).ToArray());
        }

        static void PutInt(byte[] b, int at, int v) =>
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(at), v);

        static int GetInt(byte[] b, int at) =>
            System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(at));

        public void Dispose()
        {
            stopListening.Cancel();
            listening?.Wait();
            Task[] open;
            lock (conversations)
                open = conversations.ToArray();
            // Conversations under way may end; one that stalls is cut off after a few seconds.
            if (!Task.WaitAll(open, 5000))
            {
                stop.Cancel();
                Task.WaitAll(open);
            }
        }
    }
}
