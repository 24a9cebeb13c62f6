namespace Associazioni {
    public interface IPlatformUtils {
        string getSerial();
        string getModel();
        string getPlatform();
        /// <summary>
        /// ShowAlert takes the message before the title, whereas Alert takes the title first;
        /// ShowAlert returns its bool as a Task the caller must await.
        /// </summary>
        System.Threading.Tasks.Task<bool> ShowAlert(string message, string title, string okButton, string otherAction, System.Action callbackOk, System.Action otherCallback);
        bool Alert(string title, string content, string okButton, string otherAction, System.Action callbackOk, System.Action otherCallback);
    }
    /// <summary>
    /// Declares the same three members as Associazioni.Interfaces.IReminderService, yet the two are
    /// distinct types: an object implementing only one cannot be passed where the other is
    /// expected.
    /// </summary>
    public interface IReminderService {
        void AddEvent(System.DateTime startTime, System.DateTime endTime, string title, string location, string message, System.Action<bool> callback, string id);
        bool EventExists(System.DateTime startTime, string title, string id);
        void RemoveEvent(System.DateTime startDate, string title, string id);
    }
}
namespace Associazioni.Interfaces {
    public interface IMessage {
        /// <summary>
        /// Title defaults to null, so callers may pass just the message.
        /// </summary>
        void SendMessage(string message, string title = null);
        void SendToast(string message);
        /// <summary>
        /// Being void, the method hands the confirmation outcome to confirmationAction instead of
        /// returning it.
        /// </summary>
        void SendConfirmation(string message, string title, System.Action<bool> confirmationAction);
    }
    public interface IReminderService {
        void AddEvent(System.DateTime startTime, System.DateTime endTime, string title, string location, string message, System.Action<bool> callback, string id);
        bool EventExists(System.DateTime startTime, string title, string id);
        void RemoveEvent(System.DateTime startDate, string title, string id);
    }
    public interface IShare {
        void ShareText(string text);
        string GetEmail();
    }
}
namespace Associazioni_PCL {
    /// <summary>
    /// Each interface here is a one-way notification contract whose implementer receives the
    /// updated response or item as its only argument.
    /// </summary>
    public interface IGestisciEventi {
        void updateEventi(PartecipazioneEventoResponse response);
    }
    public interface IGestisciFigli {
        void addChildren(FigliListItem figlio);
        void removeChildren(FigliListItem figlio);
    }
    public interface IModificaDatiUtente {
        void DatiUtenteModificati(FigliListItem user);
    }
    public interface ISalvaComponentiAssociazione {
        void salvaAssociazione(AssociazioniListItem associazione);
    }
}
namespace CustomLayouts {
    /// <summary>
    /// Implementers must expose ImageSource with both a getter and a setter.
    /// </summary>
    public interface ITabProvider {
        string ImageSource {
            get;
            set;
        }
    
    }
}
