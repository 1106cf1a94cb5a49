using System;
using System.ComponentModel;
using System.Threading.Tasks;
using VendorWebService;
using Xunit;

namespace Program.Tests.VendorService
{
    /// <summary>
    /// One stand-in server for the whole collection, with CALSAREN_API_BASE pointing at it. The
    /// collection runs its tests one after another, so none sees another's setting.
    /// </summary>
    public sealed class VendorServiceFixture : IDisposable
    {
        public const string Variable = "CALSAREN_API_BASE";

        public VendorServer Server { get; } = new VendorServer();

        public VendorServiceFixture() => Environment.SetEnvironmentVariable(Variable, Server.BaseAddress);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Variable, null);
            Server.Dispose();
        }

        /// <summary>
        /// True once condition holds, checked now and on each PropertyChanged; false after 10 s.
        /// </summary>
        public static async Task<bool> WaitUntil(INotifyPropertyChanged source, Func<bool> condition)
        {
            var done = new TaskCompletionSource<bool>();
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (condition())
                {
                    done.TrySetResult(true);
                }
            };
            source.PropertyChanged += handler;
            try
            {
                return condition() || await Task.WhenAny(done.Task, Task.Delay(10000)) == done.Task;
            }
            finally
            {
                source.PropertyChanged -= handler;
            }
        }
    }

    [CollectionDefinition("VendorService")]
    public class VendorServiceCollection : ICollectionFixture<VendorServiceFixture>
    {
    }
}
