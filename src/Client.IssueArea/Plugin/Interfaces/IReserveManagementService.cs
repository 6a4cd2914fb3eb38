namespace Plugin.App.Interfaces {
    /// <summary>
    /// Сервис управления резервами (данными подключенных платформ)
    /// </summary>
    public interface IReserveManagementService {
        /// <summary>
        /// Метод - Удаляет данные платформ из кэша
        /// </summary>
        void ClearReserves();

        /// <summary>
        /// Метод - Запрашивает данные подключенных платформ и кэширует ответившие
        /// </summary>
        void RefreshReserves();
    }
}
