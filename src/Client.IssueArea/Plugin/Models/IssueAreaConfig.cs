using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Plugin.App.Models {
    /// <summary>
    /// Конфигурация модуля выдачи
    /// </summary>
    public class IssueAreaConfig {
        /// <summary>
        /// Свойство - Автоматически найденные IP адреса платформ
        /// </summary>
        public List<string> AutoIps { get; set; } = new List<string>();

        /// <summary>
        /// Свойство - Ручные IP адреса платформ
        /// </summary>
        public List<string> ManualIps { get; set; } = new List<string>();

        /// <summary>
        /// Свойство - Автоматический поиск платформ
        /// </summary>
        public bool AutoIpsEnabled { get; set; }

        /// <summary>
        /// Свойство - Обнаружение зала
        /// </summary>
        public bool HallEnabled { get; set; }

        /// <summary>
        /// Свойство - Обнаружение доставки
        /// </summary>
        public bool DeliveryEnabled { get; set; }

        /// <summary>
        /// Метод - Возвращает автоматические IP адреса платформ
        /// </summary>
        public List<IPAddress> GetParsedIps() => AutoIps.Select(IPAddress.Parse).ToList();
    }
}
