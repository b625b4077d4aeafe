namespace Ucs.Windows.Resources {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UcsResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UcsResource() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ucs.Windows.Resources.UcsResource", typeof(UcsResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получен ответ: {0}.
        /// </summary>
        public static string answer_received {
            get {
                return ResourceManager.GetString("answer_received", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Позвоните для голосовой авторизации.
        /// </summary>
        public static string call_voice_auth {
            get {
                return ResourceManager.GetString("call_voice_auth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вставьте, приложите или проведите карту.
        /// </summary>
        public static string card_pending {
            get {
                return ResourceManager.GetString("card_pending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Копия чека....
        /// </summary>
        public static string check_copy {
            get {
                return ResourceManager.GetString("check_copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка разбора запроса: {0}.
        /// </summary>
        public static string error_parsing_request_with_data {
            get {
                return ResourceManager.GetString("error_parsing_request_with_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка. Повторите операцию.
        /// </summary>
        public static string error_run_operation_again {
            get {
                return ResourceManager.GetString("error_run_operation_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка печати чека. Повторить?.
        /// </summary>
        public static string error_while_printing_check {
            get {
                return ResourceManager.GetString("error_while_printing_check", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка, код ответа: {0}.
        /// </summary>
        public static string error_with_response_code {
            get {
                return ResourceManager.GetString("error_with_response_code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полный отчёт....
        /// </summary>
        public static string full_report {
            get {
                return ResourceManager.GetString("full_report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операция выполнена успешно.
        /// </summary>
        public static string operation_completed_successfully {
            get {
                return ResourceManager.GetString("operation_completed_successfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операция отменена только на терминале.
        /// </summary>
        public static string operation_has_been_deleted_on_terminal_only {
            get {
                return ResourceManager.GetString("operation_has_been_deleted_on_terminal_only", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата {0} руб..
        /// </summary>
        public static string payment_sum {
            get {
                return ResourceManager.GetString("payment_sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, подождите....
        /// </summary>
        public static string please_wait {
            get {
                return ResourceManager.GetString("please_wait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка ответа.
        /// </summary>
        public static string processing_response {
            get {
                return ResourceManager.GetString("processing_response", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возврат {0} руб..
        /// </summary>
        public static string refund_of {
            get {
                return ResourceManager.GetString("refund_of", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сверка итогов....
        /// </summary>
        public static string result_checking {
            get {
                return ResourceManager.GetString("result_checking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сверка итогов завершена.
        /// </summary>
        public static string result_checking_complete {
            get {
                return ResourceManager.GetString("result_checking_complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Краткий отчёт....
        /// </summary>
        public static string short_report {
            get {
                return ResourceManager.GetString("short_report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало оплаты....
        /// </summary>
        public static string starting_payment {
            get {
                return ResourceManager.GetString("starting_payment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Успешно.
        /// </summary>
        public static string success {
            get {
                return ResourceManager.GetString("success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации терминала.
        /// </summary>
        public static string terminal_authorization_error {
            get {
                return ResourceManager.GetString("terminal_authorization_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации терминала: {0}.
        /// </summary>
        public static string terminal_authorization_error_with_data {
            get {
                return ResourceManager.GetString("terminal_authorization_error_with_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ответ терминала.
        /// </summary>
        public static string terminal_response {
            get {
                return ResourceManager.GetString("terminal_response", resourceCulture);
            }
        }
    }
}
