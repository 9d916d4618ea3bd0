using System;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.FileProperties;
using Windows.UI.Xaml.Interop;
using System.Text;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
namespace CalsaFen
{
#if REPEATED_IN_005
    //
    // Mail Address Class，Email地址类。
    //
    [StaticAttribute(typeof(IMailAddressStatic),117440515)]
    [ActivatableAttribute(typeof(IMailAddressFactory),117440515)]
    [VersionAttribute(117440515)]
    internal sealed class MailAddress2 : IMailAddressClass
    {
        private static char[] artrimname = {'<', '>', '\'', '"', ' ', '\t', '\r', '\n' };
        private static char[] artrimaddr = { '<', '>', ' ', '\t', '\r', '\n' };
        private String displayName;
        private String emailAddress;
        private CertificateFactory certificate;
        private Object innerTag;
        private String additional;
        //
        // 构造方法根据Email地址创建一个MailAddress类。
        //
        public MailAddress2([In]string value) 
        {
            displayName = "";
            emailAddress = "";
            certificate = new CertificateFactory();
            additional = "";
            String name = "";
            String addr = "";
            int i = value.LastIndexOf(ResourceStrings.LookupString("", 62187));
            if (i == -1)
            {
                addr = value;
            }
            else
            {
                addr = value.Substring(i + 1);
                name = value.Substring(0, i);
            }

            Name = name;
            Address = addr;
        }

        //
        // 构造方法根据姓名和Email地址创建一个MailAddress类。
        //
        public MailAddress2([In]String name, [In]String address) 
        {
            displayName = "";
            emailAddress = "";
            certificate = new CertificateFactory();
            additional = "";
            this.Name = name;
            this.Address = address;
        }

        public static MailAddress2 FromString([In]String value) 
        {
            return new MailAddress2(value);
        }

        //
        // 这个属性获取Email地址域名部分。
        //
        public String GetAddressDomain() 
        {
            String text1 = "";
            int index = this.emailAddress.LastIndexOf(ResourceStrings.LookupString("", 57694));
            if (index != -1)
                return this.emailAddress.Substring(index + 1);
            return text1;
        }

        public String Additional
        {
            get
            {
                return additional;
            }
            set
            {
                if (value == null) {
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 63183));
                }
                additional = value.Trim();
            }
        }

        //
        // 这个属性获取或设置Email地址的姓名部分。
        //
        public String Name
        {
            get
            {
                return displayName;
            }
            set
            {
                if (value == null) {
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 63183));
                }
                displayName = value.Trim(artrimname);
            }
        }

        //
        // 这个属性获取或设置Email地址的Email部分。
        //
        public String Address
        {
            get
            {
                return emailAddress;
            }
            set
            {
                if (value == null) {
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 57779));
                }
                this.emailAddress = AddressFormatter.ft(value.Trim(artrimaddr));
            }
        }

        //
        // 这个属性获取Email地址非ASCII编码的Unicode字符串
        //
        public String UnicodeAddress
        {
            get
            {
                return AddressFormatter.fu(this.emailAddress);
            }
        }

        //
        // 这个属性获取或设置在和收件人进行S/MIME加密的时候用的数字证书，此证书必须包含公钥。
        //
        public CertificateFactory Certificate
        {
            get
            {
                return certificate;
            }
            set
            {
                certificate = value;
            }
        }


        internal Object InnerTag
        {
            get
            {
                return innerTag;
            }
            set
            {
                innerTag = value;
            }
        }

        //
        // 这个方法复制一个MailAddress对象。
        //
        public MailAddress2 Copy()
        {
            MailAddress2 un = new MailAddress2(this.displayName, this.emailAddress);
            un.Additional = Additional;
            un.InnerTag = this.InnerTag;
            un.Certificate = this.Certificate;
            return un;
        }

        //
        // 这个方法把MailAddress转换为（&lt;Email地址&gt;）字符串。
        //
        public String ToRcptToString() 
        {
            if (additional.Length == 0) {
                return string.Format(ResourceStrings.LookupString("", 60635), emailAddress);
            }
            return string.Format(ResourceStrings.LookupString("", 62706), emailAddress, additional);
        }

        //
        // 这个方法把MailAddress转换为(&lt;Email地址&gt; &lt;Email地址&gt;)字符串。
        //
        public override String ToString() 
        {
            if (displayName.Length == 0) {
                return string.Format(ResourceStrings.LookupString("", 58294), emailAddress);
            }
            return string.Format(ResourceStrings.LookupString("", 61778), displayName, emailAddress);
        }

        //
        // 这个方法把MailAddress转换为按Email规则编码后的&lt;Email地址&gt; &lt;Email地址&gt;字符串。
        //
        public String ToEncodedString([In]TextEncodingMode encodingType, [In]String charset) 
        {
            if (displayName.Length == 0) {
                return string.Format(ResourceStrings.LookupString("", 58294), emailAddress);
            }
            return string.Format(ResourceStrings.LookupString("", 61778), ContentLoader.EncodeHeader(displayName, charset, encodingType), emailAddress);
        }
    }
#endif
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        //
        // 这个方法通过一次读取块的方式异步读入SMTP返回头的数据。
        //
        public async System.Threading.Tasks.Task<byte[]> ReadResponseBytesAsync()
        {
            DataReader reader = new DataReader(this.socket.InputStream);
            reader.InputStreamOptions = InputStreamOptions.Partial;
            uint bytesRead = 0;
            byte[] buffer = null;
            CancellationTokenSource timeoutSource = new CancellationTokenSource();
            while (true)
            {
                try
                {
                    timeoutSource.CancelAfter(this.timeoutSeconds * 1000);
                    if (cancellationToken == CancellationToken.None)
                    {
                        bytesRead = await reader.LoadAsync(8192).AsTask(timeoutSource.Token);
                    }
                    else
                    {
                        var cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                        bytesRead = await reader.LoadAsync(8192).AsTask(cancel.Token);
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    if (timeoutSource.Token.IsCancellationRequested)
                    {
                        throw new Exception(ResourceStrings.LookupString("", 58441));
                    }
                    else
                    {
                        throw new Exception(ResourceStrings.LookupString("", 63099));
                    }
                }

                if (bytesRead == 0)
                {
                    throw new Exception(ResourceStrings.LookupString("", 58396));
                }

                buffer = new byte[bytesRead];
                reader.ReadBytes(buffer);
                reader.DetachStream();

                String readText = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                this.smtpConversation.Append(readText);
                await AppendLogAsync(readText);
                break;
            }

            return buffer;
        }
    }
#if REPEATED_IN_008
    [VersionAttribute(117440515)]
    [ActivatableAttribute(117440515)]
    internal sealed class SmtpStatusEventArgs : ISmtpStatusEventArgsClass
    {
        private String status;
        public String Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

    }
#endif
}
