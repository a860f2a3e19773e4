using System;
using System.IO;
using System.Reflection;


namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess {
    /// <summary>
    /// Represents a microservice address (or URI).
    /// </summary>
    /// <remarks>This type is immutable.</remarks>
    public struct MicroserviceAddress {
        /// <summary>The address of the currently running micro-service.</summary>
        public static readonly MicroserviceAddress Self = new MicroserviceAddress(Assembly.GetEntryAssembly());
        /// <summary>Represents an invalid address.</summary>
        public static readonly MicroserviceAddress Invalid;

        /// <summary>
        /// Determines if the two given microservice addresses are equal.
        /// </summary>
        /// <param name="addr1">A microservice address.</param>
        /// <param name="addr2">A microservice address.</param>
        /// <returns>true if the the two microservice addresses are equal; otherwise false.</returns>
        public static bool operator ==(MicroserviceAddress addr1, MicroserviceAddress addr2) {
            // string.Compare is culture-sensitive and case-sensitive here. Two null Values compare
            // equal, so Invalid equals any default-constructed address and never a named one.
            return string.Compare(addr1.Value, addr2.Value) == 0;
        }

        /// <summary>
        /// Determines if the two given microservice addresses are <b>not</b> equal.
        /// </summary>
        /// <param name="addr1">A microservice address.</param>
        /// <param name="addr2">A microservice address.</param>
        /// <returns>true if the the two microservice addresses are not equal; otherwise false.</returns>
        public static bool operator !=(MicroserviceAddress addr1, MicroserviceAddress addr2) {
            // Kept as the negation of == so the operators stay consistent.
            return !(addr1 == addr2);
        }

        /// <summary>
        /// Gets the string value of this microservice address.
        /// </summary>
        /// <value>A valid non-empty string, or <b>null</b> if this microservice address is invalid.</value>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicroserviceAddress" /> class.
        /// </summary>
        /// <param name="serviceName">The name of this service.</param>
        /// <exception cref="ArgumentNullException">serviceName</exception>
        /// <exception cref="ArgumentException">argument cannot be an empty or all-whitespace string;serviceName</exception>
        private MicroserviceAddress(string serviceName) : this() {
            // Null is checked separately so it raises ArgumentNullException rather than the
            // ArgumentException for blank names below.
            if (serviceName == null) {
                throw new ArgumentNullException("serviceName");
            }
            if (string.IsNullOrWhiteSpace(serviceName)) {
                throw new ArgumentException("argument cannot be an empty or all-whitespace string", "serviceName");
            }
            // Stored as given, without trimming, so surrounding whitespace takes part in equality.
            Value = serviceName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicroserviceAddress" /> class.
        /// </summary>
        /// <param name="destAssembly">The destination assembly.</param>
        /// <exception cref="ArgumentNullException">destAssembly</exception>
        private MicroserviceAddress(Assembly destAssembly) : this() {
            // Self passes Assembly.GetEntryAssembly(), which can be null when there is no managed
            // entry point. The throw then happens during static initialisation, so any use of this
            // type fails with TypeInitializationException.
            if (destAssembly == null) {
                throw new ArgumentNullException("destAssembly");
            }
            // Directory and extension are dropped, so /opt/agent/Monitor.dll gives Monitor. Two
            // programs with the same file name in different folders share an address.
            Value = Path.GetFileNameWithoutExtension(destAssembly.Location);
        }

        /// <summary>
        /// Determines if the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) {
            // The type test guards the unboxing cast. Null or other types give false.
            return (obj is MicroserviceAddress) && ((MicroserviceAddress)obj == this);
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
