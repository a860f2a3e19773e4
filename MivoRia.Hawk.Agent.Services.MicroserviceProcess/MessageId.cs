using System;


namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess {
    /// <summary>
    /// Represents a message ID.
    /// </summary>
    /// <remarks>
    /// Every message has a unique string ID, which is issued by the sending endpoint and is composed
    /// of the sender address and the name of the message, separated by a colon.
    /// <para>This type is immutable.</para>
    /// </remarks>
    public struct MessageId {
        /// <summary>Delimits the message ID's sender address and message name.</summary>
        public const string Separator = ":";

        /// <summary>Represents an invalid message ID.</summary>
        public static readonly MessageId Invalid;

        /// <summary>
        /// Determines if the two given message ID instances are equal.
        /// </summary>
        /// <param name="msgId1">A message ID.</param>
        /// <param name="msgId2">A message ID.</param>
        /// <returns>true if the two message ID instances are equal; otherwise false.</returns>
        public static bool operator ==(MessageId msgId1, MessageId msgId2) {
            // string.Compare uses the current culture's rules rather than ordinal ones. Two
            // invalid IDs (null Value) compare equal, and an invalid ID never equals a valid one.
            return string.Compare(msgId1.Value, msgId2.Value) == 0;
        }

        /// <summary>
        /// Determines if the two given message ID instances are <b>not</b> equal.
        /// </summary>
        /// <param name="msgId1">A message ID.</param>
        /// <param name="msgId2">A message ID.</param>
        /// <returns>true if the two message ID instances are not equal; otherwise false.</returns>
        public static bool operator !=(MessageId msgId1, MessageId msgId2) {
            // Defined through == so the two operators cannot disagree.
            return !(msgId1 == msgId2);
        }

        /// <summary>
        /// Gets the string value of this message ID.
        /// </summary>
        /// <value>A valid non-empty string, or <b>null</b> if this message ID is invalid.</value>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageId" /> class.
        /// </summary>
        /// <param name="messageType">Type of the micro-service message.</param>
        /// <exception cref="ArgumentNullException">messageType</exception>
        public MessageId(Type messageType) : this() {
            if (messageType == null) {
                throw new ArgumentNullException("messageType");
            }
            // The sender part is always the running program's address, which is computed once when
            // MicroserviceAddress is first initialised.
            var senderAddr = MicroserviceAddress.Self;
            // Name has no namespace, so same-named types in different namespaces produce the same
            // ID. Generic types keep their arity suffix, as in List`1.
            string msgName = messageType.Name;
            // For a program file Monitor.dll and a message type Ping this yields "Monitor:Ping".
            Value = string.Format("{0}{1}{2}", senderAddr, Separator, msgName);
        }

        /// <summary>
        /// Determines if the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) {
            // The type test comes first so the unboxing cast cannot fail. A null or other-typed
            // object returns false.
            return (obj is MessageId) && ((MessageId)obj == this);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString() => Value ?? $"<{nameof(Invalid)}>";
    }
}
