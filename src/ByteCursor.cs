/*
 * A read cursor over a shared byte array: Data holds the array and Position an index into it. The
 * implicit conversions from byte[] and string start a cursor at index 0. Clone and the Find
 * methods return new cursors over the same array, while ++, -- and + change the cursor they are
 * given and return that same object. Current, PeekByte and CurrentLowerCase yield 0 exactly at the
 * end of Data, so the line-break scanners and the Compare methods can step onto the end without a
 * separate bounds check. The Compare methods return 0 on a match, -1 when the cursor side is
 * longer or has the larger byte, and 1 otherwise.
 */
using System;

using System.Text;





namespace CalsaFen

{
    #region Class ByteCursor

    class ByteCursor

    {

        /// <summary>
        /// Shared by reference with every cursor cloned or found from this one, so WriteByte
        /// through any of them changes what the others read.
        /// </summary>
        internal byte[] Data;

        /// <summary>
        /// Not bounds-checked when changed; it can pass Data.Length, and then Current and PeekByte
        /// throw instead of returning 0.
        /// </summary>
        internal int Position;



        public ByteCursor()

        {            

            // A cursor made this way has no array until Data is set; IsNull reports that state,
            // and members that read Data.Length throw on it.
            Data = null;

        }



        public byte[] Bytes

        {

            get 

            {

                return this.Data;

            }

        }



        public static implicit operator ByteCursor( byte[] buffer )

        {

            ByteCursor evPtr = new ByteCursor();

            evPtr.Data = buffer;            

            return evPtr;

        }



        public static implicit operator ByteCursor( string buffer )

        {

            ByteCursor evPtr = new ByteCursor();

            // The cursor holds a new UTF-8 copy, so writes through it never reach the string.
            evPtr.Data = Encoding.UTF8.GetBytes( buffer );

            return evPtr;

        }



        public bool AtEnd

        {

            get

            {

                if( Position >= this.Data.Length ) return true;

                return false;

            }

        }



        public bool HasRemaining

        {

            get

            {

                if( Position < this.Data.Length ) return true;

                return false;

            }

        }



        public int Offset

        {

            get 

            {

                return this.Position;

            }

        }



        public byte Current

        {

            get 

            {

                // Equality, not >=, so only the position just past the last byte reads as 0; any
                // further position throws.
                if( Position == this.Data.Length ) return 0;

                return this.Data[Position];                

            }

        }



        public byte CurrentLowerCase

        {

            get 

            {

                if( Position == this.Data.Length ) return 0;

                byte ch = this.Data[Position];

                // Folds only ASCII A-Z by adding 32; every other byte, including parts of
                // multi-byte UTF-8, passes through unchanged.
                if( ch >= 'A' && ch <= 'Z' ) ch += ( byte )32;                    

                return ch;                    

            }

        }



		public bool IsNull()

		{

            if(Data == null) return true;
            	
            return false;			
		}

		#region operator >        

        public static bool operator >(ByteCursor p1, ByteCursor p2)

        {

            // Array Equals is reference equality, so cursors over two different arrays with the
            // same contents still throw ArgumentException.
            if( !p1.Data.Equals(p2.Data) ) throw new ArgumentException();

            return (p1.Position > p2.Position);            

        }

		#endregion

        #region operator >=

        public static bool operator >=(ByteCursor p1, ByteCursor p2)

        {

            if( !p1.Data.Equals(p2.Data) ) throw new ArgumentException();

            return (p1.Position >= p2.Position);

        }

		#endregion

        #region operator <

        public static bool operator <(ByteCursor p1, ByteCursor p2)

        {

            if( !p1.Data.Equals(p2.Data) ) throw new ArgumentException();

            return (p1.Position < p2.Position);

        }

		#endregion

        #region operator <=

        public static bool operator <=(ByteCursor p1, ByteCursor p2)

        {

            if( !p1.Data.Equals(p2.Data) ) throw new ArgumentException();

            return (p1.Position <= p2.Position);

        }

		#endregion



        public byte[] TakeBytes(int len)

        {
			int copy_length = len;
			int buffer_left = this.Data.Length - this.Position;
			// Clamps len to the bytes left: asking for 10 with 4 remaining returns 4 bytes.
			// Position is not advanced.
			if (len > buffer_left)
			{
				copy_length = this.Data.Length - this.Position;
			}

            byte[] buffer = new byte[copy_length];

            Buffer.BlockCopy(this.Data, this.Position, buffer, 0, copy_length );

            return buffer;        
        }


        public byte[] TakeRemainingBytes()

        {
			int copy_length;
			
            // Copies from Position to the end without moving Position.
            copy_length = this.Data.Length - this.Position;

            byte[] buffer = new byte[copy_length];

            Buffer.BlockCopy(this.Data, this.Position, buffer, 0, copy_length );

            return buffer;        
        }

		
        public byte PeekByte()

        {

            if( Position == this.Data.Length ) return 0;

            return this.Data[Position];

        }



        public byte PeekByteAt (int dist)

        {

            // Only the exact end returns 0; a dist reaching further, or back before index 0,
            // throws.
            if( Position+dist == this.Data.Length ) return 0;

            return this.Data[Position+dist];

        }



        public static ByteCursor operator ++(ByteCursor ptr)

        {            

            // Changes the given object and returns it, so every variable referring to this cursor
            // moves; use Clone to keep a position.
            ptr.Position++;

            return ptr;

        }



        public static ByteCursor operator +(ByteCursor ptr, int offset)

        {            

            // Unlike numeric +, p + 3 moves p itself by 3 and returns it; CloneAdvanced gives a
            // moved copy instead.
            ptr.Position += offset;

            return ptr;

        }



        public static ByteCursor operator --(ByteCursor ptr)

        {            

            ptr.Position--;

            return ptr;

        }



        public static Int32 operator -(ByteCursor p1, ByteCursor p2)

        {            

            // No same-array check is made here, unlike the comparison operators.
            return p1.Position - p2.Position;

        }

        

        public ByteCursor CloneAdvanced( int offset )

        {

            ByteCursor nPtr = new ByteCursor();            

            nPtr.Data = this.Data;

            nPtr.Position = this.Position + offset;

            return nPtr;

        }



        public ByteCursor Clone()

        {

            ByteCursor nPtr = new ByteCursor();            

            nPtr.Data = this.Data;

            nPtr.Position = Position;

            return nPtr;

        }



        public int Remaining

        {

            get

            {

                return this.Data.Length - this.Position;

            }

        }



        public ByteCursor FindChar( char c )

        {

            // Convert.ToByte throws OverflowException for chars above 255.
            return FindByte( Convert.ToByte( c) );            

        }



		public ByteCursor FindCharBackward( char c )

        {

            return FindByteBackward( Convert.ToByte( c) );            

        }



        public ByteCursor FindByteBackward( byte c )

        {            

            ByteCursor pFind = null;



            // Scans from the last byte of Data down to Position, so it finds the last match at or
            // after Position, never one before it.
            for( int i = this.Data.Length - 1; i >= Position; i-- )

            {                                

                if( this.Data[i] == c )

                {

                    pFind = new ByteCursor();

                    pFind.Position = i;

                    pFind.Data = this.Data;

                    break;

                }                

            }



            return pFind;            

        }



        public ByteCursor FindByte( byte c )

        {            

            ByteCursor pFind = null;
            
            for (int i = Position; i < this.Data.Length ; i++)
			{								
				if( this.Data[i] == c )
                {
					pFind = new ByteCursor();

                    pFind.Position = i;
                    
					pFind.Data = this.Data;
                   

					break;
                }                

			}



            return pFind;            

        }

        

        public ByteCursor FindAnyOf( byte[] buffer )

        {            

            int jl = buffer.Length;

            for( int i = Position; i < this.Data.Length; i++ )

            {                                

                for( int j = 0; j < jl; j++ )

                {

                    // Returns at the first position where any listed byte occurs; their order in
                    // buffer does not matter.
                    if( this.Data[i] == buffer[j] )

                    {                        

                        ByteCursor pFind = new ByteCursor();

                        pFind.Position = i;

                        pFind.Data = this.Data;

                        return pFind;

                    }

                }

            }



            return null;            

        }



        /// <summary>
        /// Finds any single byte of the encoded string, not the whole sequence. FindAnyOf("\r\n")
        /// stops at the first CR or the first LF.
        /// </summary>
        public ByteCursor FindAnyOf( string buffer )

        {            

            byte[] ptr = Encoding.UTF8.GetBytes( buffer );

            return FindAnyOf( ptr );

        }



        public ByteCursor FindLineBreak()

        {            

            // The match is a new cursor, so the increments below leave this cursor where it was.
            ByteCursor pInd = FindAnyOf( "\r\n" );

            if( pInd == null ) return null;

			// Steps over CRLF, a lone CR or a lone LF: for "ab\r\ncd" from 0 the result is offset
			// 4, for "ab\ncd" it is 3.
			if( pInd.Current == 13 )
			{
				pInd++;
				if( pInd.Current == 10 ) pInd++;
			}
			else
			{
				pInd++;
			}
			
			return pInd;
        }



        public ByteCursor FindCrLf()

        {

            ByteCursor pInd = FindAnyOf( "\r\n" );

            return pInd;

        }



		public ByteCursor FindHeaderEnd()

        {            

            // Works on a clone so this cursor stays put. Each pass steps over one line break and
            // returns if the next byte starts another break; for "a\r\n\r\nb" it returns offset 3,
            // the start of the blank line's break.
            ByteCursor pInd = Clone();

            while( true )

            {

                pInd = pInd.FindCrLf();

                // No blank line before the end gives null: a break at the very end leaves Current
                // reading 0, and the next FindCrLf from the end finds nothing.
                if( pInd == null ) return null;

                if( pInd.Current == 13 )
                {
                    pInd++;
                    if( pInd.Current == 10 ) pInd++;
                }
                else
                {
                    pInd++;
                }

                if( pInd.Current == 13 || pInd.Current == 10 ) return pInd;

            }

        }



		/// <summary>
		/// Like FindHeaderEnd, but also steps over the blank line's own break. In "a\r\n\r\nb"
		/// it returns offset 5, where "b" starts.
		/// </summary>
		public ByteCursor FindBodyStart()

        {            

            ByteCursor pInd = Clone();

            while( true )

            {

                pInd = pInd.FindCrLf();

                if( pInd == null ) return null;

                if( pInd.Current == 13 )
                {
                    pInd++;
                    if( pInd.Current == 10 ) pInd++;
                }
                else
                {
                    pInd++;
                }

                // Not a blank line yet, so search on from just after this break.
                if( pInd.Current != 13 && pInd.Current != 10 ) continue;

                if( pInd.Current == 13 )
                {
                    pInd++;
                    if( pInd.Current == 10 ) pInd++;
                }
                else
                {
                    pInd++;
                }

                return pInd;

            }

        }



		public ByteCursor FindPreviousLineStart()

        {            

            ByteCursor pInd = Clone();

            while( true )

            {

                pInd = pInd.FindCrLf();

                if( pInd == null ) return null;

                // Where this break starts, kept before stepping over it, since that offset is what
                // gets returned.
                ByteCursor pFound = pInd.Clone();

                if( pInd.Current == 13 )
                {
                    pInd++;
                    if( pInd.Current == 10 ) pInd++;
                }
                else
                {
                    pInd++;
                }

                // Returns the break ending the last non-empty line before the blank line: for
                // "a\r\n\r\nb" that is offset 1, the CR after "a".
                if( pInd.Current == 13 || pInd.Current == 10 ) return pFound;

            }

        }



        public static int CompareString( ByteCursor s, string v )

        {

            ByteCursor p1 = ( ByteCursor )Encoding.UTF8.GetBytes( v );

            return CompareBytes( s, p1 );

        }



		public static int CompareBytes(ByteCursor s, ByteCursor v)

		{            

			// Clones leave the caller's cursors unmoved.
			ByteCursor p1 = s.Clone();

			ByteCursor p2 = v.Clone();



			// Walks both cursors while bytes match; Current yields 0 at the end of either array,
			// so a side that has run out compares as a 0 byte.
			while( p1.Current == p2.Current && p1.HasRemaining )

			{

				p1++;

				p2++;                    

			}



			// Both ended together on equal bytes: "ab" against "ab" returns 0.
			if( p1.Current == p2.Current && p1.AtEnd ) return 0;



			// The cursor side running longer gives -1, as "abc" against "ab"; the reverse gives 1.
			if( p1.HasRemaining && p2.AtEnd ) return -1;

			if( p2.HasRemaining && p1.AtEnd ) return 1;



			// At the first differing byte, -1 when s has the larger one: "abd" against "abc" gives
			// -1, "abc" against "abd" gives 1.
			return p1.Current > p2.Current ? -1 : 1;

		}



        public static int CompareStringIgnoreCase( ByteCursor s, string v )

        {

            ByteCursor p1 = ( ByteCursor )Encoding.UTF8.GetBytes( v );

            return CompareBytesIgnoreCase( s, p1 );

        }



		public static int CompareBytesIgnoreCase(ByteCursor s, ByteCursor v)

		{            

			ByteCursor p1 = s.Clone();

			ByteCursor p2 = v.Clone();



			while( p1.CurrentLowerCase == p2.CurrentLowerCase && p1.HasRemaining )

			{

				p1++;

				p2++;                    

			}



			if( p1.CurrentLowerCase == p2.CurrentLowerCase && p1.AtEnd ) return 0;



			if( p1.HasRemaining && p2.AtEnd ) return -1;

			if( p2.HasRemaining && p1.AtEnd ) return 1;



			return p1.CurrentLowerCase > p2.CurrentLowerCase ? -1 : 1;

		}



        public static int ComparePrefixString( ByteCursor s, string v, int size )

        {

            ByteCursor p1 = ( ByteCursor )Encoding.UTF8.GetBytes( v );

            return ComparePrefixBytes( s, p1, size );

        }



        public static int ComparePrefixBytes( ByteCursor s, ByteCursor v,  int size )

        {            

            ByteCursor p1 = s.Clone();

            ByteCursor p2 = v.Clone();

            // count is the number of bytes compared so far, the current one included, so at most
            // size bytes are examined. For "hello world" against "hello" with size 5 the loop
            // stops with both on 'o' and count 5, and returns 0.
            int count = 1;



            while( p1.Current == p2.Current && p1.HasRemaining && count < size )

            {

                p1++;

                p2++;                    

                count++;

            }



            if( p1.Current == p2.Current && count == size ) return 0;

            // Both ran out before size bytes were compared, so sequences shorter than size still
            // match when equal in full: "ab" against "ab" with size 5 gives 0.
            if( p1.AtEnd && p2.AtEnd && count > 1 ) return 0;



            if( p1.HasRemaining && p2.AtEnd ) return -1;

            if( p2.HasRemaining && p1.AtEnd ) return 1;



            return p1.Current > p2.Current ? -1 : 1;

        }



		public static int ComparePrefixStringIgnoreCase( ByteCursor s, string v,  int size )

        {            

			ByteCursor p = ( ByteCursor )Encoding.UTF8.GetBytes( v );

            return ComparePrefixBytesIgnoreCase( s, p, size );

        }



        public static ByteCursor SeekString( ByteCursor s, string v)

        {            

            ByteCursor p1 = ( ByteCursor )Encoding.UTF8.GetBytes( v );

            ByteCursor p = s.Clone();



            for( ; p.HasRemaining; p++ )

            {

                // p1 is a new cursor at 0, so its Remaining is v's full byte length and each start
                // position is tested against all of v.
                int i = ComparePrefixBytes( p, p1, p1.Remaining );

                if( i == 0 )

                {

                    // p is this method's own clone, returned at the match start; s keeps its
                    // position.
                    return p;

                }

            }



            return null;            

        }



        public static int ComparePrefixBytesIgnoreCase( ByteCursor s, ByteCursor v,  int size )

        {            

            ByteCursor p1 = s.Clone();

            ByteCursor p2 = v.Clone();

            int count = 1;



            while( p1.CurrentLowerCase == p2.CurrentLowerCase && p1.HasRemaining && count < size )

            {

                p1++;

                p2++;                    

                count++;

            }



            // Same rules as ComparePrefixBytes, with ASCII letters compared in lower case.
            if( p1.CurrentLowerCase == p2.CurrentLowerCase && count == size ) return 0;

            if( p1.AtEnd && p2.AtEnd && count > 1 ) return 0;



            if( p1.HasRemaining && p2.AtEnd ) return -1;

            if( p2.HasRemaining && p1.AtEnd ) return 1;



            return p1.CurrentLowerCase > p2.CurrentLowerCase ? -1 : 1;

        }



        public override string ToString()

        {

            // Decodes from Position to the end of Data without moving Position.
            return Encoding.UTF8.GetString( Data, Position, Remaining );

        }


        protected internal void WriteByte( byte c )
        {
            // Writes into the shared array, so every cursor over Data and any other holder of that
            // array sees the change.
            Data[Position] = c;
        }



        public string ReadString(int length)

        {
        	// length is clamped to the bytes left, and Position does not move.
        	int buffer_left = this.Data.Length - this.Position;
        	int copy_length = length;
        	if (buffer_left < copy_length)
        	{
				copy_length = this.Data.Length - this.Position;	        		
        	}
			

            return Encoding.UTF8.GetString( Data, Position, copy_length );

        }

    }



    #endregion

}
