using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using EVDEVAN.Core;
using EVDEVAN.Core.Log4Net;
using Xunit;

namespace EVDEVAN.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ExtensionHelpers()
        {
            Assert.True(ExtensionClass.Equals(new[] { 1, 2 }, new[] { 1, 2 }));
            Assert.False(ExtensionClass.Equals(new[] { 1, 2 }, null));
            var d = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.True(d.Remove(2));
            Assert.False(d.ContainsKey("b"));
            Assert.True("Sample".Contains("sam", StringComparison.OrdinalIgnoreCase));
            Assert.True("   ".IsBlank());
            Assert.False("\t".IsBlank());
            Assert.True(((byte)0x80).IsBit(7));
            Assert.False(0x40.IsBit(7));
            TriStateEnum state = TriStateEnum.NotSet;
            state.FromNullableBool(true);
            Assert.Equal(TriStateEnum.On, state);
            state.FromNullableBool(null);
            Assert.Null(state.ToNullableBool());
            Assert.False("AaA".ContainsOnly('a', StringComparison.Ordinal));
            Assert.True("AaA".ContainsOnly('a', StringComparison.OrdinalIgnoreCase));
            Assert.Equal("42", ((TriStateEnum)42).GetFriendlyName());
        }

        [Fact]
        public void CaseInsensitiveStringComparesIgnoringCase()
        {
            Assert.Equal(0, new CaseInsenstiveString("abc").CompareTo(new CaseInsenstiveString("ABC")));
            Assert.True(new CaseInsenstiveString("abc").Equals(new CaseInsenstiveString("AbC")));
            Assert.Throws<InvalidCastException>(() => new CaseInsenstiveString("a").CompareTo((object)"a"));
            Assert.Contains(new CaseInsenstiveString("ABC"), new HashSet<CaseInsenstiveString> { new CaseInsenstiveString("abc") });
        }

        [Fact]
        public void NameValuePairsFormatAndRefuseUnknownNames()
        {
            var nvp = new NameValuePairCollection(new[] { "Path" });
            nvp.Add("path", "a b/c");
            Assert.Equal("a b/c", nvp["PATH"]);
            Assert.Equal("path=a b/c" + Environment.NewLine, nvp.ToString());
            Assert.Equal("path=a/20b/2Fc" + Environment.NewLine, nvp.ToString("E", null));
            Assert.Throws<ApplicationException>(() => nvp.Add("Other", "x"));
            Assert.Throws<ArgumentException>(() => nvp.Add("PATH", "again"));
            var serializer = new DataContractSerializer(typeof(NameValuePairCollection));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, nvp);
            stream.Position = 0;
            Assert.Equal("a b/c", ((NameValuePairCollection)serializer.ReadObject(stream))["PATH"]);
        }

        [Fact]
        public void Log4NetConfigurationRoundTripsThroughXml()
        {
            var config = new Log4NetConfiguration(new[] { "Audit", "SMTP", "Trace" });
            config.SetTraceProperty("FilePath", "/tmp/trace.log");
            config.SetTraceProperty("Level", "Warn");
            config.SetTraceProperty("FileMaxCycles", 3);
            Assert.True(config.IsModified);
            var back = Log4NetConfiguration.Deserialize(config.Serialize());
            back.SetTraceProperty("Level", "Warn");
            back.SetTraceProperty("FileMaxCycles", 3);
            Assert.False(back.IsModified);
            Assert.Equal("/tmp/trace.log", back.GetTraceProperty("FilePath"));
            Assert.Equal(100, back.GetAuditProperty("FileMaxSize"));
            Assert.Null(back.GetSMTPProperty("From"));
            Assert.Equal("Alert", back.GetSMTPProperty("Level"));
            Assert.Throws<ApplicationException>(() => new Log4NetConfiguration(new[] { "Other" }));
        }

        [Fact]
        public void SerializableDictionaryReadsIndentedXml()
        {
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
            {
                serializer.Serialize(writer, new SerializableDictionary<string, string> { { "a", "b" } });
            }
            var back = (SerializableDictionary<string, string>)serializer.Deserialize(XmlReader.Create(new StringReader(text.ToString())));
            Assert.Equal("b", back["a"]);
        }

        class Worker : AsyncInvokableBase { }

        [Fact]
        public void AsyncInvokeCompletesBothWays()
        {
            var worker = new Worker();
            var done = new ManualResetEventSlim();
            Exception seen = null;
            bool ran = false;
            worker.InvokeAsync(_ => ran = true, (s, ex) => { seen = ex; done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.True(ran);
            Assert.Null(seen);
            done.Reset();
            worker.InvokeAsync(_ => throw new InvalidOperationException("boom"), (s, ex) => { seen = ex; done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.IsType<InvalidOperationException>(seen);
        }
    }
}
