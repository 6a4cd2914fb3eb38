/*
 * Finds platforms on the local network in two stages. First, GetScanIpList expands every IPv4
 * address of this host into the 256 addresses that share its first three octets, and
 * GetAvailableIpList pings all of them in parallel, keeping those that answer. Then each responder
 * is kept only if the communication service returns platform info for it. GetPlatformIPList runs
 * both stages under a static lock, times each stage for the log and turns any failure into an
 * empty list, so its callers get a list rather than an exception.
 */
using Plugin.App.Interfaces;

using Serilog;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.App.Services {
    /// <summary>
    /// Сервис, отвечающий за обнаружение доступных зон выдачи в локальной сети
    /// </summary>
    public sealed class DetectionService : IDetectionService {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="communicationService">Сервис взаимодействия с API доступных платформ</param>
        /// <param name="logger">Сервис логирования</param>
        public DetectionService(ICommunicationService communicationService, ILogger logger) {
            _communicationService = communicationService;
            _logger = logger;
        }

        #region >> Поля PRIVATE < ---------------------------------------------

        /// <summary>
        /// Поле - Синхронизатор
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Поле - Сервис взаимодействия с API зон выдачи
        /// </summary>
        private readonly ICommunicationService _communicationService;

        /// <summary>
        /// Поле - Сервис логирования
        /// </summary>
        private readonly ILogger _logger;

        #endregion

        /// <summary>
        /// Метод - Возвращает список действующих платформ на территории клиента
        /// </summary>
        /// <returns>Список IP адресов</returns>
        public List<IPAddress> GetPlatformIPList() {
            // The lock object is static, so scans are serialized across every instance of the
            // service. A second caller waits for the running scan to end and then runs its own
            // full scan.
            lock (_lock) {
                Stopwatch stopwatch;
                List<string> availableIPs;
                List<IPAddress> parsedAvailableIPs;

                try {
                    stopwatch = Stopwatch.StartNew();

                    // Result blocks the calling thread until every ping task has ended, which is
                    // bounded by the three-second guard in GetAvailableIpList. An exception from
                    // that task arrives wrapped in an AggregateException and is handled by the
                    // catch below.
                    availableIPs = GetAvailableIpList().Result;

                    if (availableIPs != null
                        && availableIPs.Any()) {
                        // The strings are built from IPv4 prefixes plus a number from 0 to 255, so
                        // each one parses back into an IPAddress.
                        parsedAvailableIPs = availableIPs.Select(ipString => IPAddress.Parse(ipString)).ToList();
                    } else {
                        // An empty scan logs a warning and returns a new empty list without
                        // querying the communication service at all.
                        _logger.Warning("Поиск доступных IP завершен за {Time:F3}. Доступных IP адресов не было найдено", stopwatch.Elapsed.TotalSeconds);
                        return new List<IPAddress>();
                    }

                    _logger.Information("Поиск доступных IP завершен за {Time} сек: {AvailableIPs}", stopwatch.Elapsed.TotalSeconds, parsedAvailableIPs);

                    stopwatch.Restart();

                    // Answering a ping is not enough: each reachable address is asked for platform
                    // info one after another with GetPlatformInfo(ip, false), and only addresses
                    // with a non-null answer are kept.
                    var result = GetAvailablePlatforms(parsedAvailableIPs);

                    _logger.Information("Поиск платформ завершен за {Time} сек: {PlatformIPs}", stopwatch.Elapsed.TotalSeconds, result);

                    return result;
                }
                catch (Exception ex) {
                    // Any failure, including one thrown by the communication service, is logged
                    // and reported as an empty list. Callers cannot tell that apart from a network
                    // with no platforms.
                    _logger.Error(ex, "При поиске актуальных доступных платформ возникла непредвиденная ошибка: {ErrorMessage}", ex.Message);
                    return new List<IPAddress>();
                }
            }
        }

        /// <summary>
        /// Метод - Возвращает список действующих платформ с их IP адресами
        /// </summary>
        /// <param name="availableIPs">Список доступных IP адресов в локальной сети пользователя</param>
        private List<IPAddress> GetAvailablePlatforms(List<IPAddress> availableIPs) => availableIPs.Where(ip => _communicationService.GetPlatformInfo(ip, false) != null).ToList();

        /// <summary>
        /// Метод - Возвращает список IP адресов доступных в коллекции компьютерах в локальной сети пользователя
        /// </summary>
        /// <returns>Список IP адресов доступных компьютеров в локальной сети пользователя</returns>
        private async Task<List<string>> GetAvailableIpList() {
            // Ping gets its own one-second timeout, while the outer guard waits three seconds. The
            // guard therefore cuts off only a ping that has not reported its own timeout by then.
            var pingTimeout = 1000;
            var taskPingTimeout = TimeSpan.FromSeconds(3);
            var resultIps = new List<string>();
            // The list holds 256 addresses per local IPv4 address, e.g. 512 for a host with two
            // such addresses.
            var scanIps = GetScanIpList();
            var tasks = new List<Task>();

            foreach (var ip in scanIps) {
                // One pool task per address, all started at once, so the scan takes about as long
                // as the slowest single ping rather than the sum of all of them.
                tasks.Add(Task.Run(async () => {
                    using (var ping = new Ping()) {
                        try {
                            var pingTask = ping.SendPingAsync(ip, pingTimeout);
                            // The token source cancels at the same three seconds as the delay, so
                            // the delay task ends at that moment either way.
                            var delayTask = Task.Delay(taskPingTimeout, new System.Threading.CancellationTokenSource(taskPingTimeout).Token);

                            await Task.WhenAny(pingTask, delayTask);

                            // A ping still pending when the guard ends counts as a timeout. The
                            // exception thrown here is caught below, so the address is skipped
                            // without logging.
                            if (pingTask.IsCompleted == false) throw new OperationCanceledException("Превышен лимит времени");

                            // Any status other than Success, such as TimedOut, drops the address
                            // silently.
                            if (pingTask.Result.Status == IPStatus.Success) {
                                // Tasks finish on different pool threads, so adds to the shared
                                // list are serialized by locking it. The resulting order follows
                                // the order of replies, not the order of addresses.
                                lock (resultIps) {
                                    resultIps.Add(ip);
                                }
                            }
                        }
                        catch (OperationCanceledException) {
                            return;
                        }
                        catch (Exception ex) {
                            // Other failures are logged for the one address, and the rest of the
                            // scan continues.
                            _logger.Error(ex, "При отправки ping на {ip} возникла непредвиденная ошибка: {ErrorMessage}", ip, ex.Message);
                        }
                    }
                }));
            }

            // Each task catches its own exceptions, so WhenAll completes normally once every ping
            // has ended.
            await Task.WhenAll(tasks);

            return resultIps;
        }

        /// <summary>
        /// Метод - Подготавливает список возможных доступных IP адресов на основе всех IPv4 адресов компьютера
        /// </summary>
        private List<string> GetScanIpList() {
            try {
                // The host's addresses come from resolving its own name, and only IPv4 entries are
                // kept.
                var localIpNetworks = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                         .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                                         .Select(ip => ip.ToString())
                                         .Select(ipString => {
                                             var lastDotIndex = ipString.LastIndexOf('.');
                                             return ipString.Remove(lastDotIndex, ipString.Length - lastDotIndex);
                                         }).ToArray();
                var result = new List<string>();

                for (var j = 0; j < localIpNetworks.Length; j++) {
                    // i runs from 0 to 255 inclusive, so the .0 and .255 addresses are included.
                    // Two local addresses with the same prefix put it in twice, and every address
                    // in that range is then pinged twice.
                    for (var i = 0; i <= 255; i++) {
                        result.Add($"{localIpNetworks[j]}.{i}");
                    }
                }

                return result;
            }
            catch (Exception ex) {
                // If the host name cannot be resolved, the scan list is empty, and
                // GetPlatformIPList then reports that no available IPs were found.
                _logger.Error(ex, "При составлении списка всех возможных IP адресов возникла непредвиденная ошибка: {ErrorMessage}", ex.Message);
                return new List<string>();
            }
        }
    }
}
