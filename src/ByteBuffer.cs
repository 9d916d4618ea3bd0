/*
 * Growable byte array that appends raw bytes, UTF-8 text, other buffers or the unread tail of a
 * ByteCursor, and searches or trims what it holds. Storage is usually longer than the content, and
 * packedEnd marks how many leading bytes are valid. Every search, copy and decode stops at
 * packedEnd. Appends go through AppendRange, which calls EnsureCapacity first, so Storage is
 * replaced by a larger copy when free space runs short. Clear and TrimEndChars only move
 * packedEnd, leaving old bytes in place for later appends to overwrite.
 */
using System;

using System.Text;



namespace CalsaFen

{

    #region class ByteBuffer



    sealed class ByteBuffer

    {

        private int packedEnd = 0;      // position after the last valid byte

        /// <summary>
        /// Visible inside the assembly; bytes at or past Length are leftovers or unused, so readers
        /// must bound reads by Length, not Storage.Length.
        /// </summary>
        internal byte[] Storage = new byte[0];



        public ByteBuffer()

        {

            this.packedEnd = 0;            

            // Storage still holds the zero-length initializer here, so GetIncreasedBufferSize
            // gives 256 as the starting capacity.
            this.Storage = new byte[GetIncreasedBufferSize()];    

        }



        public ByteBuffer (int size)

        {

            this.packedEnd = 0;                        

            this.Storage = new byte[size];    

        }

        

        public ByteBuffer( byte[] data )

        {

            if( data == null )

            {

                // A null array yields an empty buffer over a two-byte Storage rather than
                // throwing.
                Release();

                return;

            }

            packedEnd = data.Length;

            // Capacity is at least 256: a 10-byte input gets 256 bytes of Storage, a 1000-byte
            // input gets exactly 1000.
            Storage = new byte[Math.Max(GetIncreasedBufferSize(), packedEnd)];

            Buffer.BlockCopy(data,0,Storage,0, packedEnd );

        }    



        public ByteBuffer (byte[] data, int offset, int count)

        {            

            if( data == null )

            {

                Release();

                return;

            }

            // offset and count are not checked here; Buffer.BlockCopy throws if they run past
            // data.
            packedEnd = count;

            Storage = new byte[Math.Max(GetIncreasedBufferSize(), packedEnd)];

            Buffer.BlockCopy(data,offset,Storage,0,packedEnd );

        }



        ~ByteBuffer()

        {

            Release();

        }



        public void TrimEndChars( string s )

        {            

            if( s.Length == 0 )

            {

                return;

            }

            

            int len = 0;                        

            // The string's UTF-8 bytes act as a set of single bytes, not as a sequence: for
            // content "ab \r\n" and s " \r\n", each of the last three bytes is in the set, so
            // Length drops from 5 to 2.
            byte[] arr = Encoding.UTF8.GetBytes( s );



            for( int i = packedEnd-1; i >=0; i-- )

            {

                bool m = false;

                for ( int j = 0; j < arr.Length; j++ )

                {

                    if( Storage[i] == arr[j] )

                    {                        

                        m = true;

                        break;

                    }

                }

                if( m )

                {

                    len ++;

                    continue;

                }


                // Stop at the first byte from the end that is not in the set; earlier bytes stay
                // even if they are in it.
                break;                

            }



            // Only the logical end moves; trimmed bytes remain in Storage until the next append
            // overwrites them.
            packedEnd -= len;

        }



        public void AppendString( string s )

        {            

            byte[] arr = Encoding.UTF8.GetBytes( s );

            AppendBytes( arr );

        }



        public void Clear()

        {

            packedEnd = 0;

        }



        public byte[] ToByteArray()

        {            

            // A fresh array of exactly Length bytes, so spare capacity is never handed out.
            byte[] btmp = new byte[packedEnd];            

            Buffer.BlockCopy(Storage,0, btmp, 0, packedEnd);            

            return btmp;

        }

        

        private void EnsureCapacity(int n)

        {            

            // Grows even when free space equals n exactly. Example: Storage.Length 256, Length
            // 200, n 60 gives 56 <= 60, so newsize is (256+60)*2 = 632; from 10485760 bytes up,
            // that amount is added instead of doubling.
            if (Storage.Length - packedEnd <= n)

            {
                byte[] btmp = Storage;
                int m = packedEnd;
                int newsize = Storage.Length + n;
                newsize = (newsize < 10485760) ? newsize * 2 : newsize + 10485760;

                Storage = new byte[newsize];

                Buffer.BlockCopy( btmp, 0, Storage, 0, m);                

                packedEnd = m;
            }

		}



        public void AppendBytes( byte[] data )

        {            

            AppendRange( data, 0, data.Length );

        }



        public void AppendCursor( ByteCursor data)

        {            

            // Appends from the cursor's Position to the end of its array; the cursor itself does
            // not move.
            AppendRange( data.Data, data.Position, data.Data.Length-data.Position );

        }



        public void AppendCursorCount( ByteCursor data, int len )

        {            

            // len is not clamped to the cursor's remaining bytes.
            AppendRange( data.Data, data.Position, len );            

        }



        public void AppendByte( byte c )

        {

            byte[] buf = new byte[] { c };

            AppendBytes( buf );            

        }



        public void AppendRange(byte[] data, int offset, int count)

        {            

            EnsureCapacity(count);



            Buffer.BlockCopy(data,offset, Storage, packedEnd, count);            

            

            // The end advances only after the copy, so a throwing BlockCopy leaves Length
            // unchanged.
            packedEnd += count;

        }



        public void AppendBuffer( ByteBuffer data )

        {            

            // Reads the other buffer's Storage only up to its Length, so its spare capacity is not
            // copied.
            AppendRange( data.Storage, 0, data.Length );

        }	



        /// <summary>
        /// Leaves a two-byte storage array with Length set to 0, so the buffer is empty
        /// afterwards.
        /// </summary>
        public void Release()

        {

            packedEnd = 0;            

            Storage = null;

            Storage = new byte[2];         

        }



        private int GetIncreasedBufferSize()

        {

            // Called only from the constructors, where Storage is still the zero-length
            // initializer, so the 256 branch is the one taken there.
            if( this.Storage.Length <= 0 )

            {

                return 256;

            }

            else if( this.Storage.Length <= ( 10485760 ) )

            {

                return ( this.Storage.Length ) * 2;

            }

            return ( this.Storage.Length + 10485760 );            

        }



        public int Length

        {

            get 

            {

                return this.packedEnd;

            }

        }

       

        public int IndexOfString( string s )

        {

            byte[] arr = Encoding.UTF8.GetBytes( s );            

            return IndexOfBytes( arr );

        }

        

		public int LastIndexOfString( string s )

        {

            byte[] arr = Encoding.UTF8.GetBytes( s );            

            return LastIndexOfBytes( arr );

        }



		public int IndexOfChar( char c )

        {   

			// The cast keeps only the char's low 8 bits, so this matches the char's UTF-8 form
			// only for ASCII characters.
			return IndexOfByte( (byte)c );

		}



		public int LastIndexOfChar( char c )

        {   

			return LastIndexOfByte( (byte)c );

		}



        public int IndexOfBytes( byte[] arr )

        {            

            if( arr == null || arr.Length == 0 ) return -1;

            // No match can start where fewer than arr.Length bytes remain, so the scan stops
            // there. For content "abcab" and arr "ab" the result is 0.
            if( this.packedEnd < arr.Length ) return -1;

			for( int i = 0; i< this.packedEnd ; i++ )
            {                                              

			    if( this.packedEnd - i < arr.Length ) return -1;

			    // find the exactly equal
			    int k = i;
			    int size = 0;

			    for( ; k < this.packedEnd && size < arr.Length; k++, size++ ) 
			    {
				    if (this.Storage[k] != arr[size] ) break;
			    }

			    if( size == arr.Length )
			    {
				    return i;
			    }

            }
         

            return -1;    
        }



        public int LastIndexOfBytes( byte[] arr )

        {          

            if( arr == null || arr.Length == 0 ) return -1;

			// Start positions are tried from the end; one too close to the end fails because k
			// reaches Length before size reaches arr.Length. For "abcab" and "ab" the result is 3.
			for( int i = this.packedEnd-1; i >= 0 ; i-- )
            {                                              

			    // find the exactly equal
			    int k = i;
			    int size = 0;

			    for( ; k < this.packedEnd && size < arr.Length; k++, size++ ) 
			    {
				    if (this.Storage[k] != arr[size] ) break;
			    }

			    if( size == arr.Length )
			    {
				    return i;
			    }

            }
         

            return -1;    
        }



		public int LastIndexOfByte( byte c )

        {            

			for( int i = this.packedEnd-1; i >= 0; i-- )
            {                

                if( this.Storage[i] == c )

                {

                    return i;

                }                

            }



            return -1;            

        }



        public int IndexOfByte( byte c )

        {            

            for( int i = 0; i < this.packedEnd; i++ )
            {                

                if( this.Storage[i] == c )

                {

                    return i;

                }                

            }



            return -1;            

        }



        public override string ToString()

        {

            // Decodes only the valid bytes as UTF-8.
            return Encoding.UTF8.GetString( Storage, 0, packedEnd );

        }

    }



    #endregion

}
