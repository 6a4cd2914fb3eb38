/*
 * Backs the issue area configurator window. It loads IssueAreaConfig into bindable properties,
 * lets the user add and remove manual IP addresses, finds platforms through the detection service
 * and writes everything back on save. Commands are built in the constructor, and each command's
 * exceptions are logged through its own subscription. ManualIpCollection is assigned only in
 * LoadConfig, so LoadConfigCommand has to run before adding, deleting or saving. The scan and the
 * save block, so they run on a pool thread and reach the window through the Dispatcher of the
 * AppRouterScreen view; this requires HostScreen to be an AppRouterScreen.
 */
using DynamicData.Binding;

using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Serilog;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels {
    /// <summary>
    /// ViewModel для конфигуратора модуля выдачи
    /// </summary>
    public class IssueAreaConfiguratorViewModel : ReactiveObject, IRoutableViewModel {
        #region >> Конструкторы PUBLIC << --------------------------------------------------

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логирования</param>
        /// <param name="configurationService">Сервис конфигурации</param>
        /// <param name="screen">Сервис создания вида</param>
        /// <param name="viewManager">Сервис уведомлений</param>
        /// <param name="dialogService">Сервис диалоговых окон</param>
        /// <param name="detectionService">Сервис обнаружения зон выдачи</param>
        public IssueAreaConfiguratorViewModel(ILogger logger,
                                              BaseConfigurationService<IssueAreaConfig> configurationService,
                                              IScreen screen,
                                              Resto.Front.Api.UI.IViewManager viewManager,
                                              IDialogService dialogService,
                                              IDetectionService detectionService) {
            HostScreen = screen;

            _configurationService = configurationService;
            ViewManager = viewManager;
            _dialogService = dialogService;
            _detectionService = detectionService;
            _logger = logger;

            //Инициализация переменных
            ManualIp = string.Empty;
            // AutoIpCollection starts empty, so the view and SaveConfig have a list before any
            // scan has run. ManualIpCollection is not created here.
            AutoIpCollection = new ObservableCollection<string>();
            CanAddManualIpObservable = this.WhenAnyValue(x => x.ManualIp, (manualIp) => {
                                               if (string.IsNullOrEmpty(manualIp)) return false;
                                               if (!IPAddress.TryParse(manualIp, out _)) return false;
                                               if (manualIp.Count(c => c == '.') != 3) return false;
                                               return true;
                                           });

            //Инициализация команд
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);
            AddManualIpCommand = ReactiveCommand.Create(() => {
                // The stored string is the parsed address re-rendered by IPAddress.ToString, not
                // the raw text. Duplicates are not checked, so the same address can be added
                // twice. Clearing ManualIp afterwards turns the can-execute value false again.
                ManualIpCollection.Add(IPAddress.Parse(ManualIp).ToString());
                ManualIp = string.Empty;
            }, CanAddManualIpObservable);
            DeleteManualIpCommand = ReactiveCommand.Create<string>(ip => {
                // Remove drops only the first matching string and does nothing if the address is
                // not in the collection.
                ManualIpCollection.Remove(ip);
            });
            FindAvailableIpsCommand = ReactiveCommand.CreateFromObservable(FindAvailableIps);

            //Слежение за исключениями из команд
            _disposables = new CompositeDisposable();

            // ThrownExceptions carries errors raised inside the command bodies. Each subscription
            // here logs them with the exception message as the template.
            _disposables.Add(LoadConfigCommand.ThrownExceptions
                                              .Subscribe(ex => {
                                                  _logger.Error(ex, ex.Message);
                                              }));
            _disposables.Add(SaveConfigCommand.ThrownExceptions
                                              .Subscribe(ex => {
                                                  _logger.Error(ex, ex.Message);
                                              }));
            _disposables.Add(AddManualIpCommand.ThrownExceptions
                                               .Subscribe(ex => {
                                                   _logger.Error(ex, ex.Message);
                                               }));
            _disposables.Add(DeleteManualIpCommand.ThrownExceptions
                                                  .Subscribe(ex => {
                                                      _logger.Error(ex, ex.Message);
                                                  }));
            _disposables.Add(FindAvailableIpsCommand.ThrownExceptions
                                                    .Subscribe(ex => {
                                                        _logger.Error(ex, ex.Message);
                                                    }));

            //Автоматический запуск поиска IP адресов
            this.WhenValueChanged(x => x.IsAutoIpsEnabled)
                .Subscribe(enabled => {
                    // A scan starts whenever automatic search turns on, including when LoadConfig
                    // sets it from a saved configuration. The initial false value and switching
                    // the option off start nothing. RunAsync subscribes to the observable returned
                    // by Execute, which is what starts the command.
                    if (enabled) FindAvailableIpsCommand.Execute().RunAsync(CancellationToken.None);
                });
        }

        #endregion

        #region >> Поля PRIVATE << ----------------------------------------------------------

        /// <summary>
        /// Поле - Набор подписок
        /// </summary>
        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// Поле - Сервис логирования
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Поле - Сервис конфигурации
        /// </summary>
        private readonly BaseConfigurationService<IssueAreaConfig> _configurationService;

        /// <summary>
        /// Поле - Сервис диалоговых окон
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Поле - Сервис обнаружения зон выдачи
        /// </summary>
        private readonly IDetectionService _detectionService;

        /// <summary>
        /// Поле - Конфигурационные параметры
        /// </summary>
        private IssueAreaConfig _config;

        #endregion

        #region >> Свойства PUBLIC << -------------------------------------------------------
        /// <summary>
        /// Свойство - Observable для активации кнопки добавления нового IP адреса
        /// </summary>
        public IObservable<bool> CanAddManualIpObservable { get; }

        /// <summary>
        /// Свойство - Ручной IP адрес
        /// </summary>
        [Reactive] public string ManualIp { get; set; }

        /// <summary>
        /// Свойство - Коллекция ручных IP адресов
        /// </summary>
        [Reactive] public ObservableCollection<string> ManualIpCollection { get; set; }

        /// <summary>
        /// Свойство - Коллекция автоматических IP адресов
        /// </summary>
        [Reactive] public ObservableCollection<string> AutoIpCollection { get; set; }

        /// <summary>
        /// Свойство - Автоматический поиск IP адресов
        /// </summary>
        [Reactive] public bool IsAutoIpsEnabled { get; set; }

        /// <summary>
        /// Свойство - Обнаружение зала
        /// </summary>
        [Reactive] public bool IsHallEnabled { get; set; }

        /// <summary>
        /// Свойство - Обнаружение доставки
        /// </summary>
        [Reactive] public bool IsDeliveryEnabled { get; set; }

        #endregion

        #region >> Свойства PUBLIC (корневые) << --------------------------------------------------

        /// <summary>
        /// Свойство - Dispatcher текущего окна
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        /// <summary>
        /// Свойство - Путь к ViewModel конфигуратора модуля выдачи
        /// </summary>
        public string UrlPathSegment => "IssueAreaConfiguratorView";

        /// <summary>
        /// Свойство - Сервис создания вида
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Сервис уведомлений
        /// </summary>
        public Resto.Front.Api.UI.IViewManager ViewManager { get; }

        /// <summary>
        /// Свойство - Команда загрузки конфигурации
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        /// <summary>
        /// Свойство - Команда сохранения конфигурации
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Свойство - Команда закрытия конфигуратора
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand =>
            ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);

        /// <summary>
        /// Свойство - Команда добавления нового ручного IP адреса
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddManualIpCommand { get; }

        /// <summary>
        /// Свойство - Команда удаления ручного IP адреса
        /// </summary>
        public ReactiveCommand<string, Unit> DeleteManualIpCommand { get; }

        /// <summary>
        /// Свойство - Команда поиска доступных IP адресов
        /// </summary>
        public ReactiveCommand<Unit, Unit> FindAvailableIpsCommand { get; }
        #endregion

        #region >> Методы PUBLIC << ---------------------------------------------------------

        /// <summary>
        /// Метод - Поиск доступных IP адресов
        /// </summary>
        /// <returns>Поток</returns>
        public IObservable<Unit> FindAvailableIps() {
            // The scan runs on a pool thread because GetPlatformIPList blocks for seconds.
            // RxApp.MainThreadScheduler is the scheduler on which the resulting observable
            // notifies its observers.
            return Observable.StartAsync(() => Task.Factory.StartNew(() => {
                List<IPAddress> availablePlatforms = _detectionService.GetPlatformIPList();

                // An empty result shows an error notice on the UI thread but does not stop the
                // method. The empty list then still replaces the previous automatic addresses
                // below.
                if (availablePlatforms is null || availablePlatforms.Any() is false) {
                    Dispatcher.Invoke(() => {
                        _dialogService.ShowNotification("ОШИБКА", "Не удалось обнаружить доступные платформы, проверьте подключение к интернету", "НАЗАД");
                    });
                }

                var autoIpList = availablePlatforms.Select(ip => ip.ToString()).ToList();

                // A new collection instance replaces the old one on the UI thread instead of being
                // edited. The [Reactive] setter raises the change notification for the binding.
                Dispatcher.Invoke(() => {
                    AutoIpCollection = new ObservableCollection<string>(autoIpList);
                });

            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Метод - Загрузка конфигурации
        /// </summary>
        /// <returns>Поток</returns>
        public IObservable<Unit> LoadConfig() {
            // Loading runs on the main thread scheduler, so the setters below raise their
            // notifications on the UI thread. Setting IsAutoIpsEnabled to true here fires the
            // automatic scan subscribed in the constructor.
            return Observable.Start(()
                => {
                       _config = _configurationService.Get();

                       IsHallEnabled = _config.HallEnabled;
                       IsDeliveryEnabled = _config.DeliveryEnabled;
                       IsAutoIpsEnabled = _config.AutoIpsEnabled;
                       // The saved manual list is copied into a new collection, and this is the
                       // only place ManualIpCollection gets a value.
                       ManualIpCollection = new ObservableCollection<string>(_config.ManualIps);
                   }, RxApp.MainThreadScheduler);
        }
        /// <summary>
        /// Метод - Сохранение конфигурации
        /// </summary>
        /// <returns>Поток</returns>
        public IObservable<Unit> SaveConfig() {
            // The collections are copied with ToList on the pool thread. AutoIps gets whatever the
            // last scan put in AutoIpCollection, even when automatic search is off.
            return Observable.StartAsync(() => Task.Factory.StartNew(() => {
                try {
                    var config = new IssueAreaConfig {
                        AutoIps = AutoIpCollection.ToList(),
                        ManualIps = ManualIpCollection.ToList(),
                        AutoIpsEnabled = IsAutoIpsEnabled,
                        HallEnabled = IsHallEnabled,
                        DeliveryEnabled = IsDeliveryEnabled
                    };

                    _configurationService.Save(config);
                } catch (Exception ex) {
                    // On a failed save, the user sees an error notice and the window stays open;
                    // the return skips the success notice and the close.
                    _logger?.Error(ex, "При сохранении настроек плагина произошел сбой: {exMessage}", ex.Message);

                    Dispatcher.Invoke(() => {
                        _dialogService.ShowNotification("ОШИБКА", "Не удалось активировать плагин", "НАЗАД");
                    });

                    return;
                }

                // Dispatcher.Invoke is synchronous, so the window closes only after the success
                // notification call has returned.
                Dispatcher.Invoke(() => {
                    _dialogService.ShowNotification("ПЛАГИН УСПЕШНО АКТИВИРОВАН", "Теперь вы можете использовать плагин", "ХОРОШО");
                });

                Dispatcher.Invoke(CloseView);
            }), RxApp.MainThreadScheduler);
        }
        #endregion

        #region >> Методы PRIVATE << --------------------------------------------------------

        /// <summary>
        /// Метод - Закрытие окна конфигуратора
        /// </summary>
        private void CloseView() {
            (HostScreen as AppRouterScreen)?.View.Close();
        }

        #endregion
    }
}
