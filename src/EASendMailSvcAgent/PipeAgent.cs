/*
 * Hands a binary payload to a local named-pipe server and completes a short request/reply exchange
 * with it. Agent.Send opens the pipe through PipeClient and reads the server's first message. It
 * can name an instance, rejecting the call if the reply contains ": no", then writes the payload,
 * reads the reply and writes that reply back with its type set to Code5 before closing the pipe.
 * The string overload first filters and decodes Base64 text with its own two-pass decoder. Each
 * frame starts with a 12-byte header of three big-endian int32 values (magic, type, length), where
 * length counts a 4-byte payload-length field plus the payload.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net;

namespace EASendMailSvcAgent
{
    /// <summary>
    /// Public entry point; every call opens its own PipeClient connection, so no pipe state is
    /// shared between calls.
    /// </summary>
    public class Agent
    {
        /// <summary>
        /// Runs the full exchange in a fixed order: read the server's first message, optionally
        /// send and check an instance, send the data, read the reply, echo it back. Connect sits
        /// outside the try, so a failed connect throws without reaching Disconnect; once connected,
        /// the pipe is closed on success and on any exception.
        /// </summary>
        public void Send(String instance, Byte[] data)
        {
            PipeClient pipe = new PipeClient();
              // Open smtp service pipe
            pipe.Connect();
            try
            {
                PipeClient.PipeMessage reply;
                // The first message must be consumed before anything is written; its content is
                // not inspected.
                reply = pipe.ReadResponse();
                // A null or empty instance skips the instance step entirely and goes straight to
                // sending the data.
                if (instance != null && instance.Length > 0)
                {
                    pipe.SendInstance(instance);
                    reply = pipe.ReadResponse();

                    string txtContent = reply.data;
                    // The server's answer to "inst: name" is plain text; any occurrence of ": no"
                    // aborts before the payload is sent, and the finally block still closes the
                    // pipe.
                    if (txtContent.IndexOf(": no") != -1)
                    {
                        throw new Exception("Invalid instance name");
                    }
                }

                pipe.SendData(data);

                // Wait for reply
                reply = pipe.ReadResponse();

                // The reply just read is written back with only its type replaced (SendResponse
                // also resets the magic); its length fields and text are kept, and nothing further
                // is read after this write.
                reply.Header.Type = PipeClient.MessageType.Code5;
                pipe.SendResponse(reply);
            }
            finally
            {
                pipe.Disconnect();
            }
        }

        /// <summary>
        /// Decodes Base64 text and forwards the bytes to the binary overload. Base64 characters are
        /// ASCII, so UTF-8 gives one byte per character.
        /// </summary>
        public void Send(String instance, String base64Data)
        {
            Byte[] byData = Encoding.UTF8.GetBytes(base64Data);
            Byte[] pdecoded = null;
            int cdecode;
            // pdecoded is still null here, so this first call only computes the decoded length; 0
            // means fewer than three Base64 characters were found.
            cdecode = DecodeBase64ToByteArray(byData, ref pdecoded);
            if (cdecode == 0)
            {
                throw new Exception("Invalid Base64 Data!");
            }

            // Second pass: with a buffer of exactly the computed size, the same routine now writes
            // the decoded bytes.
            pdecoded = new Byte[cdecode];
            cdecode = DecodeBase64ToByteArray(byData, ref pdecoded);

            Send(instance, pdecoded);
        }

        /// <summary>
        /// Counts the bytes that are Base64 alphabet characters or '='. When pbuffer is non-null
        /// they are also copied into it, packed from index 0, so the buffer must hold at least the
        /// returned count. Called first with null to size the buffer, then again to fill it.
        /// </summary>
        private static int CountBase64Chars(Byte[] pszBase64, ref Byte[] pbuffer)
        {
            int nlen; // length of input buffer
            int j;
            Byte aChar;
            nlen = pszBase64.Length;
            j = 0;

            for (int i = 0; i < nlen; ++i)
            {
                aChar = pszBase64[i];

                //check the character is base64 encoded char or not
                if ((aChar < 65) || (aChar > 90))
                {
                    if ((aChar < 97) || (aChar > 122))
                    {
                        if ((aChar < 48) || (aChar > 57))
                        {
                            switch (aChar)
                            {
                                case 43: //ascii code of '+' is 43
                                case 47: //ascii code of '/' is 47
                                case 61: //ascii code of '=' is 61
                                    break;
                                // Any byte outside A-Z, a-z, 0-9, '+', '/' and '=' (line breaks,
                                // spaces) is skipped without being counted.
                                default: continue;
                            }
                        }
                    }
                }

                // copy the Base64 Char
                if (pbuffer != null)
                {
                    // j advances only for accepted characters, so the copy is compacted; for
                    // "TW\r\nFu", j ends at 4.
                    pbuffer[j] = aChar;
                }

                j = j + 1;
            }

            // return the totol copied Base64 count in buffer
            return j;
        }

        /// <summary>
        /// Returns the decoded length and, when pbuffer is non-null, fills it. Inputs under three
        /// bytes, or under three Base64 characters after filtering, return 0. The filtered text is
        /// read in groups of four, and trailing '=' padding trims the byte count.
        /// </summary>
        private static int DecodeBase64ToByteArray(Byte[] pszBase64, ref Byte[] pbuffer)
        {
            int cout; //the count of return value
            int nlen;  //Actual count of all Base64 chars in pszBase64
            Byte[] pChars = null; //Custom buffer to prevent invalid base64 chars in pszBase64
            int extracnt;

            cout = 0;

            //length of the input buffer must not be less than 3
            if (pszBase64.Length < 3)
            {
                cout = 0;
                return cout;
            }

            //count the length and copy base64 encoded char to custom buffer pChars
            nlen = CountBase64Chars(pszBase64, ref pChars);

            //Base 64 Chars must not be less than 3 Chars
            if (nlen < 3)
            {
                cout = 0;
                return cout;
            }

            //Setup base64 encoded char buffer
            pChars = new Byte[nlen];
            //copy base64 encoded char to custom buffer pChars
            nlen = CountBase64Chars(pszBase64, ref pChars);


            // Counts '=' padding from the end of the filtered text; for "TWE=" extracnt is 1.
            extracnt = 0;

            //Get the count of '=' character at the end of buffer
            ////ascii code of '=' is 61
            while (pChars[nlen - extracnt - 1] == 61)
            {
                extracnt = extracnt + 1;
            }

            //calculate the return value for decoded data
            cout = nlen * 3 / 4 - extracnt;

            // caller just wants to know the count
            if (pbuffer == null)
            {
                // Length formula: "TWFu" gives 4*3/4-0 = 3, "TWE=" gives 3-1 = 2 and "TQ==" gives
                // 3-2 = 1.
                return cout;
            }

            int j;
            int k;
            Byte[] base64char = new Byte[4];
            Byte[] decodedBytes = new Byte[3];
            j = 0;
            k = 0;

            // Decodes every four-character group except the last into three output bytes; e.g.
            // eight characters run this loop once, with j and k ending at 4 and 3.
            for (int i = 0; i < nlen / 4 - 1; i++)
            {
                Buffer.BlockCopy(pChars, j, base64char, 0, 4);
                Base64CharToDecodedUInt(base64char, decodedBytes);
                j = j + 4;
                Buffer.BlockCopy(decodedBytes, 0, pbuffer, k, 3);
                k = k + 3;
            }

            // The last group is handled apart so that its padded positions are not copied out.
            base64char = new Byte[4];
            Buffer.BlockCopy(pChars, j, base64char, 0, 4);
            Base64CharToDecodedUInt(base64char, decodedBytes);

            // Only 3-extracnt bytes of the final group are stored, which keeps the output exactly
            // cout bytes long.
            for (int i = 0; i < 3 - extracnt; i++)
            {

                pbuffer[i + k] = decodedBytes[i];
            }


            return cout;
        }

        //Convert 4 Base 64 Chars into 3 bytes binary array
        private static void Base64CharToDecodedUInt(Byte[] base64char, Byte[] decodedBytes)
        {
            // Packs four 6-bit values into the low 24 bits of value, first character highest. Any
            // other byte, including '=', adds 0 after the shift. For "TWFu" the indices 19, 22, 5
            // and 46 give 0x4D616E, split into 0x4D, 0x61, 0x6E.
            uint value;
            value = 0;
            int i;

            for (i = 0; i < 4; i++)
            {
                //shift <<6 at each cycle
                value <<= 6;

                //Set the At ~ Z
                if (base64char[i] >= 65 && base64char[i] <= 90)
                  //ascii code of 'A' is 65
                  //ascii code of 'Z' is 90
                  //sub 65 --> Set the index to 0 ~ 25
                  //add internal value to (0<<6) + (index) at each cycle
                {
                    value = value + base64char[i] - 65u;
                }
                //Set the a ~ z
                else
                  if (base64char[i] >= 97 && base64char[i] <= 122)
                    //ascii code of 'a' is 97
                    //ascii code of 'z' is 122
                    //sub 97 and add 26 --> Set the index to 26 ~ 51
                    //add internal value to (0<<6) + (index) at each cycle
                {
                    value = value + base64char[i] - 97u + 26u;
                }
                //Set the 0 ~ 9
                else
                    if (base64char[i] >= 48 && base64char[i] <= 57)
                      //ascii code of '0' is 48
                      //ascii code of '9' is 57
                      //sub 48 and add 52 --> Set the index to 52 ~ 61
                      //add internal value to (0<<6) + (index) at each cycle
                {
                    value = value + base64char[i] - 48u + 52u;
                }
                //Set the '+'
                else
                      if (base64char[i] == 43)
                        //ascii code of '+' is 43
                        //add 62
                {
                    value = value + 62u;
                }
                //Set the '/'
                else
                        if (base64char[i] == 47)
                          //ascii code of '/' is 47
                          //add 63
                {
                    value = value + 63u;
                }
            }

            //byte[2] is the lowest position
            decodedBytes[2] = (byte)(value & 0xFF);
            // Shifting right by 8 between masks walks from the lowest byte to the highest, so
            // decodedBytes ends up in big-endian order.
            value >>= 8;
            //byte[1] is the middle position
            decodedBytes[1] = (byte)(value & 0xFF);
            value >>= 8;
            //byte[0] is the highest position
            decodedBytes[0] = (byte)(value & 0xFF);
            value >>= 8;

        } // end of Base64CharToDecodedUInt
    }

    /// <summary>
    /// Thin wrapper over Win32 named-pipe handles that frames messages with a big-endian header;
    /// one instance holds one handle between Connect and Disconnect.
    /// </summary>
    internal sealed class PipeClient
    {
        private static string PipeName = @"\\.\pipe\{60D44363-67D1-48ba-96A2-600D04F4F228}";
        static IntPtr invalidHandleValue = new IntPtr(-1);
        static uint openExisting = 3;
        static uint genericRead = 0x80000000;
        static uint genericWrite = 0x40000000;
        static uint errorPipeBusy = 231;
        /// <summary>
        /// Combined with pipeWait in Connect to switch the client handle to message read mode with
        /// blocking calls.
        /// </summary>
        static uint pipeReadMode = 2;
        static uint pipeWait = 0;
        /// <summary>
        /// Size of the three int32 header fields; written frames add a further 4-byte
        /// payload-length field after it.
        /// </summary>
        static int messageHeadLength = 12;
        /// <summary>
        /// Magic value placed in the first header field of every frame written; ReadResponse does
        /// not check incoming magic.
        /// </summary>
        public static int Signature = 0xEF01;
               

        /// <summary>
        /// Mirrors the header field order on the wire, although ReadResponse fills it field by
        /// field rather than marshalling the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MessageHeader
        {
            public int Magic;
            public MessageType Type;
            public int Length;
        };

        public enum MessageType
        {
            None,
            Data,
            Code2,
            Code3,
            Code4,
            Code5,
            Code6,
            Code7,
            Instance,
        };

        /// <summary>
        /// A decoded frame: PayloadLength is Header.Length minus the 4-byte length field, and data
        /// is the payload text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PipeMessage
        {
            public MessageHeader Header;
            public int PayloadLength;
            public string data;
        };

        // Win32 API calls
	    [DllImport( "Kernel32.dll",EntryPoint="CreateFileA", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern IntPtr CreateFileA( string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template );
	    [DllImport( "Kernel32.dll", EntryPoint="ReadFile", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern bool ReadFile( IntPtr file, IntPtr buffer, uint size, ref uint cbRead, IntPtr overlapped );
	    [DllImport( "Kernel32.dll", EntryPoint="WriteFile", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern bool WriteFile( IntPtr file, IntPtr buffer, uint size, ref uint cbWritten, IntPtr overlapped );
	    [DllImport( "Kernel32.dll", EntryPoint="CloseHandle", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern bool CloseHandle( IntPtr handle );
	    [DllImport( "Kernel32.dll", EntryPoint="WaitNamedPipeA", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern bool WaitNamedPipeA( string name, uint timeout); 
	    [DllImport( "Kernel32.dll", EntryPoint="SetNamedPipeHandleState", CharSet=CharSet.Ansi, SetLastError=true)]
	    static extern bool SetNamedPipeHandleState( IntPtr pipe, ref uint mode, IntPtr unused1, IntPtr unused2 );

        /// <summary>
        /// Holds the sentinel -1 whenever no pipe is open; Disconnect relies on it to avoid closing
        /// twice.
        /// </summary>
        IntPtr pipeHandle = invalidHandleValue;

        public PipeClient()
        {
        }
	
        public void Connect()
        {
            uint mode;
		
            // Retries opening until a handle is obtained; only a busy pipe leads to a wait, and
            // any other error throws a Win32Exception.
            while( true )
            {
                
                pipeHandle = CreateFileA( PipeName, 
                                          genericRead|genericWrite, 
                                          0, 
                                          IntPtr.Zero, 
                                          openExisting, 
                                          0, 
                                          IntPtr.Zero );
                // break if the pipe handle is valid
                if( pipeHandle != invalidHandleValue )
                    break;
			
                // throw a Win32 exception, if error is not ERROR_PIPE_BUSY
                int errorCode = Marshal.GetLastWin32Error();
                if ( errorCode != errorPipeBusy )
                    throw new Win32Exception( errorCode );

                // wait for the connection
                if(WaitNamedPipeA(PipeName,10000)==false)
                {
                    errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception( errorCode );
                }
            }		


		    // Set pipe state to PIPE_READMODE_MESSAGE if pipewait is 0;
		    mode = pipeReadMode | pipeWait;

        	// With mode 2|0 each ReadFile returns data from one message; the return value of this
        	// call is not checked.
        	SetNamedPipeHandleState( pipeHandle, 
                                     ref mode, 
                                     IntPtr.Zero, 
                                     IntPtr.Zero );
        }
	
        /// <summary>
        /// Reads a 12-byte header, converts its three int32 fields from network byte order, then
        /// reads Length more bytes. The first 4 of those bytes are skipped as the payload-length
        /// field, and the rest is decoded as text.
        /// </summary>
        public PipeMessage ReadResponse()
        {
            PipeMessage message;	

            message = new PipeMessage();

            int headsize = messageHeadLength;
            Byte[] data = new Byte[headsize];

            ReadBytes(data, 0, headsize);
            // The header bytes are copied to unmanaged memory only so Marshal.ReadInt32 can pull
            // out each field by offset.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(headsize);
            Marshal.Copy(data, 0, unmanagedPointer, headsize);

            int rawMagic = System.Runtime.InteropServices.Marshal.ReadInt32(unmanagedPointer);

            int rawType = System.Runtime.InteropServices.Marshal.ReadInt32(AddPtr(unmanagedPointer, 4));
            int rawLength = System.Runtime.InteropServices.Marshal.ReadInt32(AddPtr(unmanagedPointer, 8));

                message.Header.Magic = IPAddress.NetworkToHostOrder(rawMagic);
                message.Header.Type = (MessageType)IPAddress.NetworkToHostOrder(rawType);
                message.Header.Length = IPAddress.NetworkToHostOrder(rawLength);

                Marshal.FreeHGlobal(unmanagedPointer);

                data = new Byte[message.Header.Length];
                ReadBytes(data, 0, message.Header.Length);
                // Assumes Header.Length is at least 4; a header Length of 20 yields a 16-byte text
                // payload.
                message.PayloadLength = message.Header.Length - 4;

                // Decoded with the process's default encoding, the same one SendInstance and
                // SendResponse use to encode.
                message.data = System.Text.Encoding.Default.GetString(data, 4, message.PayloadLength);

            return message;
        }
		
	    /// <summary>
	    /// Offsets a native pointer using 32-bit or 64-bit arithmetic, matching the pointer size of
	    /// the running process.
	    /// </summary>
	    private static IntPtr AddPtr( IntPtr ptr, int offset )
        {
            if (Marshal.SizeOf(typeof(IntPtr)) == Marshal.SizeOf(typeof(int)))
            {
                int ipBase = ptr.ToInt32();
                int retVal32;
                retVal32 = ipBase + offset;

                return new IntPtr(retVal32);
            }
            else
            {
                long ipBase = ptr.ToInt64();
                long retVal64;
                retVal64 = ipBase + offset;

                return new IntPtr(retVal64);
            }
        }

        /// <summary>
        /// Builds one buffer holding the header, the 4-byte length and the "inst: name\r\n" text,
        /// so the whole frame goes out through a single WriteBytes call.
        /// </summary>
        public void SendInstance(string instance)
        {
            int magic = IPAddress.HostToNetworkOrder(Signature);
            int itemType = IPAddress.HostToNetworkOrder((int)MessageType.Instance);
            string text = String.Format("inst: {0}\r\n", instance);
            Byte[] textData = Encoding.Default.GetBytes(text);
            int chardatalen = textData.Length;
            // For instance "a" the text is 9 bytes, so the header length is 13 and the inner
            // length field is 9.
            int cbdata = IPAddress.HostToNetworkOrder(4 + chardatalen);
            int chdata = IPAddress.HostToNetworkOrder(chardatalen);

            IntPtr unmanagedPointer = Marshal.AllocHGlobal(messageHeadLength + 4);
            Marshal.WriteInt32(unmanagedPointer, magic);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 4), itemType);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 8), cbdata);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 12), chdata);

            Byte[] byData = new Byte[messageHeadLength + 4 + chardatalen];
            Marshal.Copy(unmanagedPointer, byData, 0, messageHeadLength + 4);
            Marshal.FreeHGlobal(unmanagedPointer);

            Buffer.BlockCopy(textData, 0, byData, messageHeadLength + 4, chardatalen);
            WriteBytes(byData, 0, byData.Length);
        }

        /// <summary>
        /// Same framing as SendInstance, but the header and the payload are written by two separate
        /// WriteBytes calls.
        /// </summary>
        public void SendData(byte[] data)
        {

            // writing head structure
            int magic = IPAddress.HostToNetworkOrder(Signature);
            int itemType = IPAddress.HostToNetworkOrder((int)MessageType.Data);
            int chardatalen = data.Length;
            int cbdata = IPAddress.HostToNetworkOrder(4 + chardatalen);
            int chdata = IPAddress.HostToNetworkOrder(chardatalen);

            IntPtr unmanagedPointer = Marshal.AllocHGlobal(messageHeadLength + 4);
            Marshal.WriteInt32(unmanagedPointer, magic);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 4), itemType);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 8), cbdata);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 12), chdata);

            Byte[] byData = new Byte[messageHeadLength + 4];
            Marshal.Copy(unmanagedPointer, byData, 0, messageHeadLength + 4);
            Marshal.FreeHGlobal(unmanagedPointer);
            WriteBytes(byData, 0, byData.Length);

            // writing data
            WriteBytes(data, 0, data.Length);
        }

        /// <summary>
        /// Serializes a message back onto the pipe: the magic is forced to Signature, and Type,
        /// Header.Length and PayloadLength are written as they stand, followed by the re-encoded
        /// text.
        /// </summary>
        public void SendResponse(PipeMessage message)
        {
            message.Header.Magic = Signature;

            int magic    = IPAddress.HostToNetworkOrder(message.Header.Magic);
            int itemType = IPAddress.HostToNetworkOrder((int)message.Header.Type);
            int cbdata   = IPAddress.HostToNetworkOrder(message.Header.Length);
            int ch = IPAddress.HostToNetworkOrder(message.PayloadLength);

            IntPtr unmanagedPointer = Marshal.AllocHGlobal(messageHeadLength + 4);
            Marshal.WriteInt32(unmanagedPointer, magic);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 4), itemType);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 8), cbdata);
            Marshal.WriteInt32(AddPtr(unmanagedPointer, 12), ch);

            Byte[] byData = new Byte[messageHeadLength + 4];
            Marshal.Copy(unmanagedPointer, byData, 0, messageHeadLength + 4);
            Marshal.FreeHGlobal(unmanagedPointer);
            Byte[] textBytes = Encoding.Default.GetBytes(message.data);
            WriteBytes(byData, 0, byData.Length);
            WriteBytes(textBytes, 0, textBytes.Length);
        }
	
        /// <summary>
        /// Writes length bytes from startIndex in chunks of at most 8194 bytes, copying each chunk
        /// into unmanaged memory for WriteFile. A 20000-byte buffer goes out as 8194, 8194 and
        /// 3612.
        /// </summary>
        public void WriteBytes(byte[] bytes, int startIndex, int length)
        {
            int clength = length;
            int ctodo = clength;
            uint cdone = 0;
            int maxlength=8194;
            int max = 0;

            while (ctodo > 0)
            {
                if (ctodo > maxlength)
                {
                    max = maxlength;
                }
                else
                {
                    max = ctodo;
                }

                IntPtr unmanagedPointer = Marshal.AllocHGlobal(max);
                // The source offset is startIndex plus the bytes already written, so a partial
                // write resumes where the previous one stopped.
                Marshal.Copy(bytes, startIndex + (clength - ctodo), unmanagedPointer, max);
                cdone = 0;
                WriteFile(pipeHandle, unmanagedPointer, (uint)max, ref cdone, IntPtr.Zero);
                Marshal.FreeHGlobal(unmanagedPointer);

                // A write reporting zero bytes raises the last Win32 error; otherwise ctodo
                // shrinks by the bytes actually written.
                if (cdone == 0)
                {
                   throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                ctodo = ctodo - (int)cdone;
            }

        }

        /// <summary>
        /// Loops until exactly count bytes land in bytes starting at startIndex, each pass asking
        /// only for the bytes still missing. The do-while issues at least one ReadFile even when
        /// count is zero.
        /// </summary>
        public void ReadBytes(byte[] bytes, int startIndex, int count)
        {
            int cdone = 0;

            do
            {
                uint cread = 0;
                uint cremain = (uint)(count - cdone);
                IntPtr unmanagedPointer = Marshal.AllocHGlobal((int)cremain);

                ReadFile(pipeHandle, unmanagedPointer, cremain, ref cread, IntPtr.Zero);

                // A read returning zero bytes frees the buffer and raises the last Win32 error, so
                // a closed pipe surfaces as an exception rather than a short buffer.
                if (cread == 0)
                {
                    Marshal.FreeHGlobal(unmanagedPointer);
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                Marshal.Copy(unmanagedPointer, bytes, startIndex + cdone, (int)cread);
                Marshal.FreeHGlobal(unmanagedPointer);

                // move forwards
                cdone += (int)cread;
            } while (cdone < count);
        }

        // Close the pipe
        public void Disconnect()
        {
            // Resetting the handle to the sentinel makes repeated Disconnect calls no-ops.
            if (pipeHandle != invalidHandleValue)
            {
                CloseHandle(pipeHandle);
                pipeHandle = invalidHandleValue;
            }

        }

    } // End of PipeClient class
}
