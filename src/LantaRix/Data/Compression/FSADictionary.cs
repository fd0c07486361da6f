using System;
using System.IO;
using System.IO.Compression;
using LantaRix.Common;

namespace LantaRix.Data.Compression
{            
    /// <summary>
    /// Represents a Finite-state acceptor dictionary, read in from a data file.
    /// </summary>
    public sealed class FSADictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FSADictionary"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file with the FSA dictionary.</param>
        public FSADictionary(string fileName)
        {
            // A missing file raises ArgumentException before any stream is opened.
            if (!File.Exists(fileName))
                throw new ArgumentException("File not found: " + fileName);

            // create input stream
            Stream fs = null;
            // A ".gz" extension (case-sensitive) is read through GZipStream. Any other extension
            // is read as raw bytes.
            if (Path.GetExtension(fileName) == ".gz")
                fs = new GZipStream(new FileStream(fileName, FileMode.Open), CompressionMode.Decompress, false);
            else
                fs = new FileStream(fileName, FileMode.Open);
            // check if file is valid dictionary
            int option = 0;
            // The first four bytes form a little-endian int. At end of stream ReadByte returns -1,
            // which sets all the bits.
            for (int i = 0; i < 32; i += 8)
                option |= fs.ReadByte() << i;
            int dicLength = 0;
            // If the first int equals this marker, the length follows in the next four bytes.
            // Otherwise the first int is the length itself, and the data is decoded below.
            if (option == unchecked((int)0xF5A0D1C7))
                for (int i = 0; i < 32; i += 8)
                    dicLength |= fs.ReadByte() << i;
            else
                dicLength = option;
            // The length must be positive and below 16 MiB (0x1000000). This caps the allocation
            // and rejects a header of -1.
            if (dicLength <= 0 || dicLength >= 0x1000000)
            {
                fs.Close();
                throw new Exception("Dictionary " + fileName + " is corrupt.");
            }
            // dictionary is valid - read it into memory
            data = new byte[dicLength];
            int totalRead = 0;
            int readCount;
            // Stream.Read, and GZipStream in particular, may return fewer bytes than requested, so
            // reading loops until the buffer is full or the stream ends.
            while (totalRead < dicLength && (readCount = fs.Read(data, totalRead, dicLength - totalRead)) > 0)
                totalRead += readCount;
            if (totalRead < dicLength)
            {
                fs.Close();
                throw new Exception("Dictionary " + fileName + " is corrupt.");
            }
            // read auxiliary data
            MaxDepth = 0;
            // MaxDepth follows the data as a little-endian int and sizes the traversal stacks. If
            // the stream has ended, it becomes -1.
            for (int i = 0; i < 32; i += 8) //max depth
                MaxDepth |= fs.ReadByte() << i;
            fs.Close();
            // decode dictionary
            if (option != unchecked((int)0xF5A0D1C7))
                for (int i = 0; i < dicLength; i += 4)
                {
                    // Bytes 3, 2 and 1 are each shifted right by two bits. The low two bits of the
                    // previous byte move into the top of the next, while the top two flag bits of
                    // byte 1 stay in place.
                    data[i + 3] = (byte)((data[i + 3] >> 2) | ((data[i + 2] & 0x03) << 6));
                    data[i + 2] = (byte)((data[i + 2] >> 2) | ((data[i + 1] & 0x03) << 6));
                    data[i + 1] = (byte)(((data[i + 1] & 0x3F) >> 2) | (data[i + 1] & 0xC0));
                }
        }

        /// <summary>
        /// Gets the maximum depth of the dictionary.
        /// </summary>
        /// <value>The maximum depth of the dictionary.</value>
        public int MaxDepth { get; private set; }
        /// <summary>
        /// Gets the initial transition pointer.
        /// </summary>
        /// <value>The initial transition pointer.</value>
        public int InitialTransitionPtr { get { return 0; } }

        private byte[] data;

        /// <summary>
        /// Outputs the dictionary to file in human readable form.
        /// </summary>
        /// <param name="file">The file name to output dictionary to.</param>
        /// <returns>The number of words written.</returns>
        public int OutputDictionary(string file)
        {
            StreamWriter fs = new StreamWriter(file);
            // A fixed "\n" makes the output the same on every platform.
            fs.NewLine = "\n";
            int n = 0;
            this.ProcessToFinalTransitions(InitialTransitionPtr, delegate(byte[] d, int c)
            {
                fs.WriteLine(ArrayTools.UTF8GetString(d, 0, c));
                n++;
                return true;
            });
            fs.Close();
            return n;
        }

        /// <summary>
        /// Determines whether the transition pointer is valid.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>
        /// 	<c>true</c> if the transition pointer is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValid(int transitionPtr)             { return transitionPtr >= 0; }
        /// <summary>
        /// Determines whether finite-state acceptor is the transition pointer is in is in accepting mode (accepting a string defined by the path). 
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>
        /// 	<c>true</c> if in accepting mode; otherwise, <c>false</c>.
        /// </returns>
        public bool ToFinalState(int transitionPtr)        { return (data[transitionPtr + 1] & 0x80) > 0; }
        /// <summary>
        /// Determines whether this is the last transition for the finite-state acceptor in the state the transition pointer is in.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>
        /// 	<c>true</c> if this is the last transition for the finite-state acceptor in the state the transition pointer is in; otherwise, <c>false</c>.
        /// </returns>
        public bool LastTransitionInState(int transitionPtr) { return (data[transitionPtr + 1] & 0x40) > 0; }
        /// <summary>
        /// Gets the character that is transitioned to with the transition the transition pointer is in.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>The character that is transitioned to with the transition the transition pointer is in.</returns>
        public char Character(int transitionPtr)           { return (char)data[transitionPtr]; }
        /// <summary>
        /// Gets the character byte that is transitioned to with the transition the transition pointer is in.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>The character byte that is transitioned to with the transition the transition pointer is in.</returns>
        public byte CharacterByte(int transitionPtr)       { return data[transitionPtr]; }
        /// <summary>
        /// Gets the state offset (start index) of the state that is transitioned to with the transition the transition pointwr is in.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>
        /// The state offset (start index) of the state that is transitioned to with the transition the transition pointwr is in.
        /// </returns>
        public int Offset(int transitionPtr)
        {
            return ((data[transitionPtr + 1] & 0x3F) << 16 | data[transitionPtr + 2] << 8 | data[transitionPtr + 3]) << 2;
        }
        /// <summary>
        /// Gets the transition pointer of the next transition (forwards in a state).
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>The transition pointer of the next transition (forwards in a state).</returns>
        static int NextSibling(int transitionPtr)         { return transitionPtr + 4; }

        /// <summary>
        /// Finds the transition that transitions to the finite-state acceptor state, by character byte.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="c">The character byte.</param>
        /// <returns>The transition pointer that transitions using the character byte.</returns>
        public int FindTransitionLabeled(int transitionPtr, byte c)
        {
            int ptr = transitionPtr;
            while (true)
            {
                if (Character(ptr) == c)
                    return ptr;
                if (LastTransitionInState(ptr))
                    return -1;
                ptr = NextSibling(ptr);
            }
        }

        /// <summary>
        /// Follows the transition pointer and returns the transition pointer that follows (the start transition index of the state that is transitioned to).
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns>The transition pointer of the transition that follows.</returns>
        public int FollowTransition(int transitionPtr) 
        { 
            int ptr = Offset(transitionPtr);
            // An offset of 0 means no outgoing state, because position 0 holds the initial state
            // and is never a target.
            return ptr == 0 ? -1 : ptr;
        }

        /// <summary>
        /// Follows the transition pointer if it is has a valid following transition (a non-zero state offset).
        /// </summary>
        /// <param name="transitionPtr">The transition pointer (out and in).</param>
        /// <returns>True if the transition has been followed (that is, the state it transitions to is non-zero).</returns>
        public bool FollowTransitionIfValid(ref int transitionPtr)
        {
            // The pointer is changed only on success, so callers can keep the current transition
            // when there is no target.
            int ptr = Offset(transitionPtr);
            if (ptr == 0)
                return false;
            transitionPtr = ptr;
            return true;
        }

        /// <summary>
        /// Follows a byte array path through the finite-state acceptor.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="str">The string of bytes to follow.</param>
        /// <returns>The transition pointer at the end of the path, or -1 if the path cannot be followed.</returns>
        public int FollowPath(int transitionPtr, byte[] str)
        {
            // Returns -1 as soon as a byte is missing or a state has no target. An empty array
            // returns the start pointer unchanged.
            int ptr = transitionPtr;
            for (int i = 0; i < str.Length; i++)
                if (!IsValid(ptr = FindTransitionLabeled(ptr, str[i])))
                    break;
                else if (!IsValid(ptr = FollowTransition(ptr)))
                    break;
            return ptr;
        }

        /// <summary>
        /// Process all paths that lead to a given character byte.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="processToTransition">The character byte transition.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToTransition(int transitionPtr, byte processToTransition, ProcessFinalTransitionDelegate action)
        {
            // Starts with an empty prefix.
            ProcessToTransition(transitionPtr, processToTransition, null, 0, action);
        }

        /// <summary>
        /// Process all paths that lead to a given character byte. A continuation constructor with previous data already read from the dictionary.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="processToTransition">The character byte transition.</param>
        /// <param name="previousData">The array of bytes already processed before this constructor.</param>
        /// <param name="previousDataCount">The length of valid bytes in previousData.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToTransition(int transitionPtr, byte processToTransition, byte[] previousData, int previousDataCount, ProcessFinalTransitionDelegate action)
        {
            // we use Depth First Search for expanding this finite-state network
            // that means that maximum depth for number of subStates the algorithm can expand is Dictionary.MaxDepth
            // implicit stack is therefore:
            byte[] arrCharancter = new byte[MaxDepth];
            // The prefix and the path share one buffer of MaxDepth bytes. A path plus prefix
            // longer than MaxDepth would overflow it.
            int iCharCount = previousDataCount;
            if (previousData != null && previousDataCount > 0)
                for (int i = 0; i < previousDataCount; i++)
                    arrCharancter[i] = previousData[i];
            int[] arrCurrentTransition = new int[MaxDepth];
            // initalize
            int iStackCount = 0;
            // Each stack slot holds the transition currently tried at that depth. Depth in the
            // stack matches the characters in the buffer.
            arrCurrentTransition[iStackCount++] = transitionPtr;
            // loop cycle
            while (iStackCount > 0)
            {
                // read the current transition
                int curTrans = arrCurrentTransition[iStackCount - 1];
                // char of this transition
                byte curTransCharByte = this.CharacterByte(curTrans);
                // eventual char written for this transition
                bool writeChar = curTransCharByte == processToTransition;
                // read this subtree
                arrCharancter[iCharCount++] = curTransCharByte;
                // stop searching after the last char at the current level has not been found
                bool processBreak = false;
                if (writeChar)
                {
                    if (action != null)
                        if (!action(arrCharancter, iCharCount - 1))
                            return;
                    // The walk does not go below a matching transition, so each path stops at its
                    // first occurrence of the byte.
                    processBreak = true;
                }
                // if there are more nested subtrees
                if (processBreak || !this.FollowTransitionIfValid(ref curTrans))
                {
                    // if we are returning from dead-end we unwrap the stack
                    while (iStackCount > 0 && LastTransitionInState(curTrans = arrCurrentTransition[iStackCount - 1]))
                    {
                        iStackCount--;
                        iCharCount--;
                    }
                    if (iStackCount > 0)
                    {
                        iStackCount--;
                        iCharCount--;
                        // Replaces the top level's transition with its next sibling, dropping that
                        // level's character so the sibling can write its own.
                        arrCurrentTransition[iStackCount++] = NextSibling(curTrans);
                    }
                }
                else
                {
                    // The target pointer is pushed, so its first transition is tried next at one
                    // level deeper.
                    arrCurrentTransition[iStackCount++] = curTrans;
                }
            }
        }

        /// <summary>
        /// Process all paths that lead to a final transition (end of path into valid state).
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToFinalTransitions(int transitionPtr, ProcessFinalTransitionDelegate action)
        {
            // Starts with an empty prefix, the way OutputDictionary lists every word.
            ProcessToFinalTransitions(transitionPtr, null, 0, action);
        }

        /// <summary>
        /// Process all paths that lead to a final transition (end of path into valid state). A continuation constructor with previous data already read from the dictionary.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="previousData">The array of bytes already processed before this constructor.</param>
        /// <param name="previousDataCount">The length of valid bytes in previousData.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToFinalTransitions(int transitionPtr, byte[] previousData, int previousDataCount, ProcessFinalTransitionDelegate action)
        {
            // we use Depth First Search for expanding this finite-state network
            // that means that maximum depth for number of subStates the algorithm can expand is Dictionary.MaxDepth
            // implicit stack is therefore:
            byte[] arrCharancter = new byte[MaxDepth];
            int iCharCount = previousDataCount;
            if (previousData != null && previousDataCount > 0)
                for (int i = 0; i < previousDataCount; i++)
                    arrCharancter[i] = previousData[i];
            int[] arrCurrentTransition = new int[MaxDepth];
            // initalize
            int iStackCount = 0;
            arrCurrentTransition[iStackCount++] = transitionPtr;
            // loop cycle
            while (iStackCount > 0)
            {
                // read the current transition
                int curTrans = arrCurrentTransition[iStackCount - 1];
                // read this subtree
                arrCharancter[iCharCount++] = this.CharacterByte(curTrans);
                // if there are more nested subtrees
                bool processBreak = false;
                if (this.ToFinalState(curTrans))
                {
                    if (action != null)
                        if (!action(arrCharancter, iCharCount))
                            return;
                    processBreak = true;
                }
                if (processBreak || !this.FollowTransitionIfValid(ref curTrans))
                    if (this.FollowTransitionIfValid(ref curTrans))
                        arrCurrentTransition[iStackCount++] = curTrans;
                    else
                    {
                        // if we are returning from dead-end we unwrap the stack
                        while (iStackCount > 0 && LastTransitionInState(curTrans = arrCurrentTransition[iStackCount - 1]))
                        {
                            iStackCount--;
                            iCharCount--;
                        }
                        if (iStackCount > 0)
                        {
                            iStackCount--;
                            iCharCount--;
                            arrCurrentTransition[iStackCount++] = NextSibling(curTrans);
                        }
                    }
                else
                    arrCurrentTransition[iStackCount++] = curTrans;
            }
        }

        /// <summary>
        /// Processes all paths which lead either to a character byte transition or to a final transition.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="processToTransition">The character byte transition.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToTransitionOrFinalTransition(int transitionPtr, byte processToTransition, ProcessFinalTransitionDelegate action)
        {
            // Starts with an empty prefix.
            ProcessToTransitionOrFinalTransition(transitionPtr, processToTransition, null, 0, action);
        }

        /// <summary>
        /// Processes all paths which lead either to a character byte transition or to a final transition.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <param name="processToTransition">The character byte transition.</param>
        /// <param name="previousData">The data already read from the dictionary.</param>
        /// <param name="previousDataCount">The length of valid bytes in previousData.</param>
        /// <param name="action">Process delegate to invoke.</param>
        public void ProcessToTransitionOrFinalTransition(int transitionPtr, byte processToTransition, byte[] previousData, int previousDataCount, ProcessFinalTransitionDelegate action)
        {
            // we use Depth First Search for expanding this finite-state network
            // that means that maximum depth for number of subStates the algorithm can expand is Dictionary.MaxDepth
            // implicit stack is therefore:
            byte[] arrCharancter = new byte[MaxDepth];
            int iCharCount = previousDataCount;
            if (previousData != null && previousDataCount > 0)
                for (int i = 0; i < previousDataCount; i++)
                    arrCharancter[i] = previousData[i];
            int[] arrCurrentTransition = new int[MaxDepth];
            // initalize
            int iStackCount = 0;
            arrCurrentTransition[iStackCount++] = transitionPtr;
            // loop cycle
            while (iStackCount > 0)
            {
                // read the current transition
                int curTrans = arrCurrentTransition[iStackCount - 1];
                // char of this transition
                byte curTransCharByte = this.CharacterByte(curTrans);
                // eventual char written for this transition
                bool writeChar = curTransCharByte == processToTransition;
                // read this subtree
                arrCharancter[iCharCount++] = curTransCharByte;
                // stop searching after the last char at the current level has not been found
                bool processBreak = false;
                if (writeChar || this.ToFinalState(curTrans))
                {
                    if (action != null)
                        if (!action(arrCharancter, writeChar ? iCharCount - 1 : iCharCount))
                            return;
                    processBreak = true;
                }
                // if there are more nested subtrees
                if (processBreak || !this.FollowTransitionIfValid(ref curTrans))
                    if (writeChar || !this.FollowTransitionIfValid(ref curTrans))
                    {
                        // if we are returning from dead-end we unwrap the stack
                        while (iStackCount > 0 && LastTransitionInState(curTrans = arrCurrentTransition[iStackCount - 1]))
                        {
                            iStackCount--;
                            iCharCount--;
                        }
                        if (iStackCount > 0)
                        {
                            iStackCount--;
                            iCharCount--;
                            arrCurrentTransition[iStackCount++] = NextSibling(curTrans);
                        }
                    }
                    else
                        arrCurrentTransition[iStackCount++] = curTrans;
                else
                    arrCurrentTransition[iStackCount++] = curTrans;
            }
        }

        /// <summary>
        /// Gets the transition info.
        /// </summary>
        /// <param name="transitionPtr">The transition pointer.</param>
        /// <returns></returns>
        private string TransitionInfo(int transitionPtr)
        {
            // Formats one transition for inspection. An invalid pointer is reported as not valid
            // instead of being read.
            if (!IsValid(transitionPtr))
                return "Transition not valid";
            return string.Format("'{0}' (IsValid: {1}, ToFinalState: {2}, LastTransitionInState: {3})", Character(transitionPtr), IsValid(transitionPtr), ToFinalState(transitionPtr), LastTransitionInState(transitionPtr));
        }

        /// <summary>
        /// Process final transition delegate.
        /// </summary>
        /// <param name="data">The array of bytes.</param>
        /// <param name="dataCount">The length of valid bytes in data.</param>
        /// <returns>True if the correspond process should be continued, False if the process should be cancelled.</returns>
        public delegate bool ProcessFinalTransitionDelegate(byte[] data, int dataCount);
    }
}
