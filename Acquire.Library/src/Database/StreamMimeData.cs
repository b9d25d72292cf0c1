/*
 * Wraps a stream with a MIME type and turns it into a byte array on first demand, caching the
 * array and disposing the source stream at that point. Later ToBytes and CreateStream calls reuse
 * the cached array, and OverrideSetValue swaps in a new stream and clears the cache.
 */
namespace Acquire.Library.Database {
    using System;
    using System.IO;

    public class StreamMimeData : IDisposable {
        private Stream stream;
        private byte[] data = null;
        /// <summary>
        /// Guards the read-and-cache step so concurrent ToBytes calls read the source stream only
        /// once.
        /// </summary>
        private readonly object lockObject = new object();

        #region Construction & Destruction

        public StreamMimeData(Stream stream, string mimeType = "binary/octet-stream") {
            this.stream = stream;
            this.MimeType = mimeType;
        }

        ~StreamMimeData() {
            this.Dispose(false);
        }
        #endregion

        public string MimeType { get; set; }

        public Stream CreateStream() {
            // Each call returns a fresh non-writable MemoryStream over the cached array, so
            // callers each get their own position.
            return new MemoryStream(this.ToBytes(), false);
        }

        /// <summary>
        /// Returns the stream as an array of bytes.
        /// </summary>
        public byte[] ToBytes() {
            lock(this.lockObject) {
                // Only the first call reads; afterwards the stream field is null and the cached
                // array is returned.
                if(this.data == null) {
                    // A seekable stream is rewound and read into an array sized by its Length, so
                    // bytes before its current position are included.
                    if(this.stream.CanSeek) {
                        var data = new byte[this.stream.Length];
                        this.stream.Seek(0, SeekOrigin.Begin);
                        // A single Read may return fewer bytes than asked for.
                        for(int read = 0, count = 1; read < data.Length && count > 0; read += count) {
                            count = this.stream.Read(data, read, data.Length - read);
                        }

                        this.data = data;
                    }
                    else {
                        // A non-seekable stream is copied from its current position in 1024-byte
                        // chunks until Read returns 0.
                        using(MemoryStream tmpStream = new MemoryStream()) {
                            int bytesRead = 1;
                            while(this.stream.CanRead && bytesRead > 0) {
                                byte[] buffer = new byte[1024];
                                bytesRead = this.stream.Read(buffer, 0, 1024);
                                tmpStream.Write(buffer, 0, bytesRead);
                            }

                            this.data = tmpStream.ToArray();
                        }
                    }

                    // Once its bytes are cached the source stream is released, so this object owns
                    // and consumes the stream it was given.
                    this.stream.Dispose();
                    this.stream = null;
                }
            }

            return this.data;
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void OverrideSetValue(Stream newValue) {
            if(this.stream != null) {
                this.stream.Dispose();
            }

            this.stream = newValue;
            // Clearing the cache makes the next ToBytes read the new stream; if the old stream was
            // already read, the field was null and nothing was disposed.
            this.data = null;
        }

        protected virtual void Dispose(bool isDisposing) {
            // Only a stream not yet read is disposed here; the finalizer passes false and leaves
            // the stream alone.
            if(isDisposing && this.stream != null) {
                this.stream.Dispose();
            }
        }
    }
}
