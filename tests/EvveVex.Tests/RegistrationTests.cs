using System.Linq;
using Xunit;

namespace EvveVex.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void AssemblyScanRegistersStaticFieldsAndIdentity()
        {
            var info = new RegAssemblyInfo(typeof(TransString).Assembly);

            Assert.Equal("EvveVex", info.Name);
            Assert.True(info.TypesCount > 0);
            // static LogCategory fields are named after their place and registered
            Assert.Equal("EvveVex.LogCategory.Trace", LogCategory.Trace.Str);
            Assert.Contains(LogCategory.Trace, LogCategory.Fixed);
            // their titles are translation uses of the module, group and field
            var use = Translation.Usage.Find("EvveVex").Find("EvveVex.LogCategory").First(t => t.Str == "Trace");
            Assert.Equal("Trace", use.Key.Str);
            // static AppItems join the application's settings
            Assert.Contains(AppTranslation.Instance, AppWork.Items);
        }
    }
}
