using System.Collections.Generic;
using GxIAPINET;
using Xunit;

// The factory is a process-wide singleton: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GxIAPINET.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void CallsBeforeInitThrowNotInitialised()
        {
            IGXFactory objFactory = IGXFactory.GetInstance();
            Assert.False(objFactory.IsInit());
            CGalaxyException ex = Assert.Throws<CGalaxyException>(() => objFactory.UpdateDeviceList(200, new List<IGXDeviceInfo>()));
            Assert.Equal((int)GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, ex.GetErrorCode());
        }
    }
}
