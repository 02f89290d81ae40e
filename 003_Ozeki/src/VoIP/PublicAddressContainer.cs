using Ozeki.Common;
using Ozeki.Network;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Keeps public address resolution current by querying when NAT settings or listened endpoints
    /// change and on a repeating timer while NAT is on.
    /// </summary>
    public class PublicAddressContainer : IDisposable
    {
        #region Private fields

        private IPublicAddressResolver _publicAddressResolver;
        private IConfigurator _config;
        private Timer _timer;

        #endregion

        #region Constructors

        public PublicAddressContainer(DependencyContainer container)
        {
            _publicAddressResolver = container.Resolve<IPublicAddressResolver>();
            _config = container.Resolve<IConfigurator>();
            _config.PropertyChanged += Config_PropertyChanged;

            _timer = new Timer();
            _timer.Elapsed += Timer_Elapsed;

            // The interval setting is in seconds and Timer uses milliseconds; a value of 30 gives
            // 30000. A zero or negative value makes Timer throw. The timer is started here if NAT
            // is already enabled, and otherwise when NAT configuration changes with NAT enabled.
            _timer.Interval = (_config.NatQueryInterval) * 1000;

            if (_config.NatConfiguration != null && _config.NatConfiguration.UseNat)
            {
                StartQueryNewThread();
                _timer.Start();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Stops the periodic query; later configuration changes start no query.
        /// </summary>
        public void Dispose()
        {
            _config.PropertyChanged -= Config_PropertyChanged;
            _timer.Stop();
            _timer.Dispose();
        }

        #endregion

        #region Private methods

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared in lower case, so matching ignores case.
            string propName = e.PropertyName.ToLower();

            if (propName == "natqueryinterval")
            {
                _timer.Interval = (_config.NatQueryInterval) * 1000;
            }
            else if (propName == "natconfiguration")
            {
                if (_config.NatConfiguration.UseNat)
                {
                    // An immediate query runs on a background task so results come before the
                    // first tick.
                    StartQueryNewThread();
                    _timer.Start();
                }
                else
                {
                    _timer.Stop();
                }
            }

            // A plain if rather than else-if, so this is checked independently of the NAT branches
            // above.
            if (propName == "listenedendpoints")
            {
                StartQueryNewThread();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on the timer's thread-pool thread; overlapping ticks are absorbed by the
            // resolver's in-progress check.
            StartQuery();
        }

        /// <summary>
        /// Because of blocking querying implemented in this class, querying (StartQuery()) are executed on a new thread 
        /// to avoid unnecessary slow-down.
        /// </summary>
        private void StartQueryNewThread()
        {
            Task.Factory.StartNew(() => StartQuery());
        }

        /// <summary>
        /// Sends query for public addresses. Local addresses are taken from _config.ListenedEndpoints
        /// </summary>
        private void StartQuery()
        {
            // Taking addresses from ListenedEndpoints keeps the query in step with what
            // PBXNetworkChangeHandler last published.
            List<string> localAddresses = _config.ListenedEndpoints.Select(address => address.Address).ToList();
            _publicAddressResolver.QueryPublicAddresses(localAddresses, _config.NatConfiguration);
        }

        #endregion
    }
}
