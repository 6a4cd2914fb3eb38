using Newtonsoft.Json;

using Plugin.Client.IssueArea.Interfaces;
using Plugin.Client.IssueArea.Models;

using System;
using System.Net;
using System.Net.Http;

namespace Plugin.Client.IssueArea.Client {
    /// <summary>
    /// Клиент API платформы зоны выдачи
    /// </summary>
    public sealed class PlatformClient : IPlatformClient {
        /// <summary>
        /// Поле - Порт API платформы
        /// </summary>
        public const int Port = 5075;

        /// <summary>
        /// Поле - HTTP клиент с коротким таймаутом
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };

        /// <summary>
        /// Метод - Запрашивает данные платформы
        /// </summary>
        /// <param name="ip">IP адрес платформы</param>
        public PlatformInfo GetInfo(IPAddress ip) {
            var json = _httpClient.GetStringAsync($"http://{ip}:{Port}/api/info").GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<PlatformInfo>(json);
        }
    }
}
