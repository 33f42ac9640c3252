/*
 * Extends the module-load exception with a second, nested exception that happened after the
 * primary one. The nested exception survives serialization under the key NestedException:
 * GetObjectData writes it and the protected constructor reads it back, so both must use the same
 * key. ToString reports the type, message, primary exception and nested exception in one block.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace b
{
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// ToString fills the placeholders in order: type, message, primary (inner) exception text,
        /// nested exception text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private Exception nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return this.nestedException;
            }
            set
            {
                this.nestedException = value;
            }
        }

        public override string ToString()
        {
            string innerExceptionString;
            string nestedExceptionString;
            // A missing inner or nested exception prints as an empty section instead of causing a
            // failure.
            if (InnerException != null)
            {
                innerExceptionString = InnerException.ToString();
            }
            else
            {
                innerExceptionString = string.Empty;
            }
            if (NestedException != null)
            {
                nestedExceptionString = NestedException.ToString();
            }
            else
            {
                nestedExceptionString = string.Empty;
            }
            // The first argument, base.GetType(), is the runtime type, so a subclass prints its
            // own name.
            object[] args = new object[4]
            {
                base.GetType(),
                Message != null ? Message : string.Empty,
                innerExceptionString != null ? innerExceptionString : string.Empty,
                nestedExceptionString != null ? nestedExceptionString : string.Empty
            };
            return string.Format(formatString, args);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.nestedException, typeof(Exception));
        }
    }
}
