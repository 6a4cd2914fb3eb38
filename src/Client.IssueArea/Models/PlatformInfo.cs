namespace Plugin.Client.IssueArea.Models {
    /// <summary>
    /// Данные платформы зоны выдачи
    /// </summary>
    public class PlatformInfo {
        /// <summary>
        /// Свойство - Название платформы
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Свойство - Версия платформы
        /// </summary>
        public string Version { get; set; }
    }
}
