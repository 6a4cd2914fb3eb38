using Awesome.Worker.Base;

using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;

using Serilog;

using System;
using System.Threading;

namespace Plugin.App.Workers {
    /// <summary>
    /// Рабочий, отвечающий за актуальность данных о платформах, в данный момент подключенных к плагину
    /// </summary>
    [Precreation]
    public class RefreshPlatformsWorker : BaseWorker {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логирования</param>
        /// <param name="reserveManagementService">Сервис управления резервами</param>
        public RefreshPlatformsWorker(ILogger logger, IReserveManagementService reserveManagementService) 
            : base(nameof(RefreshPlatformsWorker), TimeSpan.FromSeconds(2), false, logger) {
            // Runs every 2 seconds and starts as soon as it is constructed.
            _reserveManagementService = reserveManagementService;
            Start();
        }

        /// <summary>
        /// Поле - Сервис управления резервами
        /// </summary>
        private readonly IReserveManagementService _reserveManagementService;

        /// <summary>
        /// Метод - Действия, выполняющиеся при каждом запуске рабочего
        /// </summary>
        public override void Elapsed() {
            _reserveManagementService.ClearReserves();
            // Each tick clears the reserves, blocks this worker for 400 ms, and then loads them
            // again. During that pause the reserves stay cleared.
            Thread.Sleep(400);
            _reserveManagementService.RefreshReserves();
        }
    }
}
