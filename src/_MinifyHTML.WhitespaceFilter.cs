/*
 * A write-only Stream placed in front of the response sink. Write drops spaces, tabs, CR and LF
 * that follow a '>' when the next non-whitespace byte is '<'. Whitespace seen after a '>' is held
 * in _pending across Write calls, so a run split between two writes is still judged correctly.
 * Close writes out anything still held. The filter works on single bytes and compares them with
 * ASCII values only.
 */
using System;
using System.IO;

// a Response.Filter that drops the whitespace between one tag's > and the next <
namespace _m._MinifyHTML
{
    public class WhitespaceFilter : Stream
    {
        private Stream _sink;
        private bool _afterTag = false;
        private MemoryStream _pending = new MemoryStream();

        public WhitespaceFilter(Stream sink)
        {
            _sink = sink;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            MemoryStream output = new MemoryStream(count);
            for (int i = offset; i < offset + count; i++)
            {
                byte b = buffer[i];
                if (_afterTag && (b == ' ' || b == '\t' || b == '\r' || b == '\n'))
                {
                    // held back until the next character shows whether a tag follows
                    _pending.WriteByte(b);
                    continue;
                }
                // Trace for "a>  <b": the two spaces are held, the '<' discards them, and the
                // output is "a><b". For "a>  b", the 'b' releases the spaces first, so text after
                // a tag keeps its spacing.
                if (b != '<')
                {
                    _pending.WriteTo(output);
                }
                _pending.SetLength(0);
                output.WriteByte(b);
                // Any byte other than '>' clears the flag, so whitespace after text or inside a
                // tag passes through untouched.
                _afterTag = b == '>';
            }
            output.WriteTo(_sink);
        }

        public override void Flush()
        {
            // Whitespace still held in _pending is not written by Flush; only Close writes it to
            // the sink.
            _sink.Flush();
        }

        public override void Close()
        {
            _pending.WriteTo(_sink);
            _pending.SetLength(0);
            _sink.Close();
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
