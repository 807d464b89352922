using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Reflection;

namespace System.ComponentModel
{
    /// <summary>
    /// Estensioni per i tipi INotifyPropertyChanged
    /// </summary>
    public static class INotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Lancia l'evento PropertyChanged per il tipo che è di INotifyPropertyChanged
        /// </summary>
        /// <remarks>Questo metodo rileverà il nome del membro chiamante e lo passerà come parametro per lanciare l'evento
        /// PropertyChanged.</remarks>
        /// <param name="propObject">oggetto su cui lanciare l'evento</param>
        /// <param name="propertyName">Nome della propretà</param>
        public static void RaisePropertyChanged(this INotifyPropertyChanged propObject, [CallerMemberName] string propertyName = "")
        {
            // Assumes the event is backed by a private field with the same name, as for a
            // field-like event; a custom add/remove event has no such field and nothing is raised.
            EventInfo eventInfo = propObject.GetType().GetEvent("PropertyChanged");
            // The field is looked up on the type that declares the event, a base class included.
            FieldInfo eventField = eventInfo != null ? eventInfo.DeclaringType.GetField(eventInfo.Name, BindingFlags.NonPublic | BindingFlags.Instance) : null;
            MulticastDelegate eventDelagate = (MulticastDelegate)eventField?.GetValue(propObject);
            if (eventInfo != null && eventDelagate != null)
            {
                PropertyChangedEventArgs eventArgs = new PropertyChangedEventArgs(propertyName);
                if (eventDelagate != null)
                {
                    foreach (var handler in eventDelagate.GetInvocationList())
                    {
                        // Each handler is invoked through reflection with the object as sender; an
                        // exception thrown by a handler arrives wrapped in
                        // TargetInvocationException.
                        handler.Method.Invoke(handler.Target, new object[] { propObject, eventArgs });
                    }
                }
            }
        }
    }
}
