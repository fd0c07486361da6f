using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using LantaRix.Common;

namespace LantaRix.Data.Compression
{
  /// <summary>
  /// Holds a finite-state dictionary as one byte array pinned in memory, so transitions can be
  /// walked through raw pointers. Each transition takes 4 bytes: the character, then flags and a
  /// target offset.
  /// </summary>
  public sealed class FSADictionaryUnsafe
  {
    // signature marking the new version of the dictionary file format
    private const int SignatureDictionary = -174009913;

    public int MaxDepth
    {
      get;
      private set;
    }
    byte[] data; // contains dictionary
    GCHandle gch;
    unsafe byte* dataPtr;   // speed-up access to the data
    
    public unsafe FSADictionaryUnsafe(string fileName)
    {
      if (!File.Exists(fileName)) {
        throw new FileNotFoundException("File not found: " + fileName);
      }
      Stream fs;
      if (Path.GetExtension(fileName) == ".gz") {
        fs = new GZipStream(new FileStream(fileName, FileMode.Open), CompressionMode.Decompress);
      } else {
        fs = new FileStream(fileName, FileMode.Open);
      }
      int dataLen = 0;
      // read signature, marks new version of dictionary file format
      int sig = 0;
      // Reads a little-endian 32-bit int one byte at a time. ReadByte returns -1 at end of stream,
      // which ORs in all bits set, so a short file yields a negative value.
      for (int i = 0; i < 32; i += 8)
      {
        sig |= fs.ReadByte() << i;
      }
      // In files without the signature, the first int is already the data length, so sig is reused
      // as dataLen.
      if (sig == SignatureDictionary)
      {
        // new version of dictionary
        for (int i = 0; i < 32; i += 8)
        {
          dataLen |= fs.ReadByte() << i;
        }
      }
      else
      {
        // old version of dictionary
        dataLen = sig;
      }
      // The length must be positive and below 2^24 (16777216) bytes. This also rejects the -1
      // produced by a truncated header.
      if (dataLen <= 0 || dataLen >= 16777216)
      {
        fs.Close();
        throw new Exception("Dictionary " + fileName + " is corrupt.");
      }

      data = new byte[dataLen];
      // A single Read may return fewer bytes than asked for, and a GZipStream often does, so
      // reading loops until the data is filled or the stream ends.
      int totalRead = 0;
      int readCount;
      while (totalRead < dataLen && (readCount = fs.Read(data, totalRead, dataLen - totalRead)) > 0)
        totalRead += readCount;
      if (totalRead < dataLen)
      {
        fs.Close();
        throw new Exception("Dictionary " + fileName + " is corrupt.");
      }
      // MaxDepth sizes the stackalloc buffers of the Process methods, so it must be at least the
      // longest word length plus one.
      MaxDepth = 0;
      for (int i = 0; i < 32; i += 8)
      {
        MaxDepth |= fs.ReadByte() << i;
      }
      fs.Close();
      // if there is no signature, then it is old dictionary needing conversion
      if (sig != SignatureDictionary)
      {
        // Converts old-format records in place to the layout that Offset reads. Byte 1 keeps its
        // two flag bits (192). Its low six bits shift right by 2, and each later byte takes the
        // two low bits of the byte before it. This needs dataLen to be a multiple of 4, or data[i
        // + 3] goes past the end of the array.
        for (int i = 0; i < dataLen; i += 4)
        {
          data[i + 3] = (byte)((data[i + 3] >> 2) | ((data[i + 2] & 3) << 6));
          data[i + 2] = (byte)((data[i + 2] >> 2) | ((data[i + 1] & 3) << 6));
          data[i + 1] = (byte)(((data[i + 1] & 63) >> 2) | (data[i + 1] & 192));
        }
      }

      // Pinning keeps the GC from moving data, so dataPtr stays valid for the object's lifetime.
      // The finalizer releases the handle.
      gch = GCHandle.Alloc(data, GCHandleType.Pinned);
      dataPtr = (byte*)(void*)gch.AddrOfPinnedObject();
    }

    /// <summary>
    /// Frees the pin. After this, any pointer taken from InitialTransitionPtr or the Follow methods
    /// is dangling.
    /// </summary>
    ~FSADictionaryUnsafe()
    {
      if (gch.IsAllocated)
      {
        gch.Free();
      }
    }

    #region Transition processing
    /// <summary>
    /// Initial transition, single transition denoting the whole dictionary
    /// </summary>
    public unsafe byte* InitialTransitionPtr
    {
      get
      {
        return dataPtr;
      }
    }

    /// <summary>
    /// Writes every word one per line, with '\n' line endings, and returns the word count.
    /// </summary>
    public unsafe int OutputDictionary(string file)
    {
      StreamWriter fs = new StreamWriter(file);
      fs.NewLine = "\n";
      int n = 0;
      ProcessToFinalTransitions(this.InitialTransitionPtr,
          delegate(byte* data, int dataCount)
          {
              fs.WriteLine(ArrayTools.UTF8GetString(data, 0, dataCount));
              n++;
              return true;
          });
      fs.Close();
      return n;
    }

    /// <summary>
    /// Check if transition is not null (not valid)
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Indicates if transition is valid</returns>
    public unsafe bool IsValid(byte* transitionPtr)
    {
      return transitionPtr != null;
    }

    /// <summary>
    /// Check if transition is final
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Indicates whether transition is final</returns>
    public unsafe bool ToFinalState(byte* transitionPtr)
    {
      // Bit 7 (128) of byte 1 marks a transition that ends a word.
      return (*(transitionPtr + 1) & 128) > 0;
    }

    /// <summary>
    /// Check if transition is last in the current state
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Indicates whether transition is last in current state</returns>
    public unsafe bool LastTransitionInState(byte* transitionPtr)
    {
      // Bit 6 (64) of byte 1 marks the last transition of a state. The sibling scans stop on it.
      return (*(transitionPtr + 1) & 64) > 0;
    }

    /// <summary>
    /// Return char of the transition
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Char that transition has</returns>
    public unsafe char Character(byte* transitionPtr)
    {
      // Characters are single bytes, so only values 0-255 can come back.
      return (char)(*transitionPtr);
    }

    /// <summary>
    /// Returns the transition value (arc that transition has), needed for calculating jump to next transition
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Transition offset</returns>
    public unsafe int Offset(byte* transitionPtr)
    {
      // The offset is 22 bits: the low 6 bits of byte 1 plus bytes 2 and 3, times 4 because
      // transitions are 4-byte aligned. For example, bytes 1-3 = 0x01,0x00,0x02 give
      // ((1<<16)|2)<<2 = 262152.
      return ((((*(transitionPtr + 1)) & 63) << 16) | (*(transitionPtr + 2) << 8) | (*(transitionPtr + 3))) << 2;
    }

    /// <summary>
    /// Get pointer to the next transition, for going along the transitions of the current state
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <returns>Pointer to next transition</returns>
    private unsafe static byte* NextSibling(byte* transitionPtr)
    {
      return transitionPtr + 4;
    }

    /// <summary>
    /// Find and return address of the first transition with char 'c' in the state, otherwise return null
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <param name="c">Character</param>
    /// <returns>First transition with char 'c'</returns>
    public unsafe byte* FindTransitionLabeled(byte* transitionPtr, byte c)
    {
      // Scans siblings in order and returns the first match. A state with no match returns null
      // after its last transition.
      byte* arrow = transitionPtr;
      while (true)
      {
        if (*arrow == c)
        {
          return arrow;
        }
        if ((*(arrow + 1) & 64) > 0)
        {
          return null;
        }
        arrow = NextSibling(arrow);
      }
    }

    /// <summary>
    /// Find transition, then follow transition, if there is no arc with char 'c'
    /// this method return null, else returns address of next transition, following the 
    /// transition with char 'c' in the currently processing state
    /// </summary>
    /// <param name="transitionPtr">Pointer to transition</param>
    /// <param name="c">Character</param>
    /// <returns>Pointer to next transition</returns>
    public unsafe byte* FindAndFollowTransition(byte* transitionPtr, byte c)
    {
      byte* arrow = transitionPtr;

      while (true)
      {
        if (*arrow == c)
        {
          // An offset of 0 is not checked here, so a matched final transition with no outgoing
          // state gives dataPtr itself.
          return dataPtr + Offset(arrow);     // returns pointer to the next state
        }
        if ((*(arrow + 1) & 64) > 0)
        {
          return null;
        }
        arrow = NextSibling(arrow);
      }
    }

    /// <summary>
    /// Follows transition, returning pointer to the transition in next state
    /// </summary>
    /// <param name="transitionPtr">Pointer to the transition</param>
    /// <returns>Pointer to the transition in next state</returns>
    public unsafe byte* FollowTransition(byte* transitionPtr)
    {
      int of = Offset(transitionPtr);
      return dataPtr + (of);     // returns pointer to the next state
    }

    /// <summary>
    /// Follows transition, returning pointer to the transition in next state,
    /// and checks if transition is valid
    /// </summary>
    /// <param name="transitionPtr">Pointer to the transition</param>
    /// <returns>is transition valid</returns>
    public unsafe bool FollowTransitionIfValid(ref byte* transitionPtr)
    {
      int of = Offset(transitionPtr);
      // Offset 0 means the transition has no next state. FollowTransitionIfValid and the Process
      // methods rely on this as the leaf marker.
      if (of == 0)
      {
        return false;
      }
      transitionPtr = dataPtr + (of);     // returns pointer to the next state
      return true;
    }

    /// <summary>
    /// Follows string, return pointer to transition encoding the prefix of string.
    /// If prefix is not in dictionary, method returns null
    /// </summary>
    /// <param name="transitionPtr">Pointer to the transition</param>
    /// <param name="str">String</param>
    /// <returns>Pointer to complete string</returns>
    public unsafe byte* FollowPath(byte* transitionPtr, byte[] str)
    {
      // An empty str returns transitionPtr unchanged.
      byte* arrow = transitionPtr;

      foreach (byte c in str)
      {
        while (true)
        {
          // Each matched byte moves to the next state. The returned pointer is the first
          // transition of the state reached after the whole string.
          if (*arrow == c)
          {
            arrow = dataPtr + Offset(arrow);     // returns pointer to the next state
            break;
          }
          if ((*(arrow + 1) & 64) > 0)
          {
            return null;
          }
          arrow = NextSibling(arrow);
        }
      }

      return arrow;
    }
    
    /// <summary>
    /// data points into a stack buffer that is reused after the call returns, so a callback must
    /// copy what it needs. Returning false stops the walk.
    /// </summary>
    public unsafe delegate bool ProcessFinalTransitionDelegate(byte* data, int dataCount);

    /// <summary>
    /// Processes strings from dictionary, from transition which doesn't encode
    /// the final character of word to the one encoding final characters, and calls delegate,
    /// while stopping processing from the wished transition, so if one is in 'Predmeti'
    /// he won't get results like 'PredmetCrkveni', 'PredmetiNarodni', 'PredmetUnutarnji'
    /// </summary>
    /// <param name="transitionPtr">Transition pointer</param>
    /// <param name="processToTransition">Character to transition to</param>
    /// <param name="action">Method to call on end of processing</param>
    public unsafe void ProcessToTransition(byte* transitionPtr, byte processToTransition,
      ProcessFinalTransitionDelegate action)
    {
      ProcessToTransition(transitionPtr, processToTransition, null, 0, action);
    }

    public unsafe void ProcessToTransition(byte* transitionPtr, byte processToTransition,
      byte[] previousData, int previousDataCount, ProcessFinalTransitionDelegate action)
    {
      // Both buffers hold MaxDepth entries and nothing is bounds-checked. Words deeper than
      // MaxDepth, or previousDataCount plus depth beyond it, overrun the stack.
      byte* data = stackalloc byte[MaxDepth];
      byte* dataPtr = data;
      byte** stack = stackalloc byte*[MaxDepth];
      byte** stackPtr = stack;
      // The prefix is copied in, and the walked characters are saved after it.
      if (previousData != null && previousDataCount > 0)
      {
        for (int i = 0; i < previousDataCount; i++)
        {
          *dataPtr++ = previousData[i];
        }
      }
      *stackPtr++ = transitionPtr;
      while (stackPtr > stack)
      {
        byte* transition = *(stackPtr - 1);
        // A transition labeled processToTransition ends the walk on that branch. Its character is
        // saved, then left out of the length passed to action (hence the -1), and it is not
        // followed.
        bool ended = *transition == processToTransition;
        *dataPtr++ = *transition;     // save character

        if (ended)
        {
          if (action != null && !action(data, (int)(dataPtr - data) - 1))
          {
            return;
          }
        }

        // follow transition, possibly to next state
        if (!ended && FollowTransitionIfValid(ref transition))
        {
          *stackPtr++ = transition;
        }
        else
        {
          // pop transitions which are last in their states, going back up in the dictionary
          while (stackPtr > stack && LastTransitionInState(*(stackPtr - 1)))
          {
            stackPtr--;
            dataPtr--;
          }
          if (stackPtr > stack)
          {
            // move to next transition in currently processing state
            dataPtr--;
            transition = *(stackPtr - 1);
            *(stackPtr - 1) = transition + 4;
          }
        }
      }
    }

    /// <summary>
    /// Processes strings from dictionary, from transition which doesn't encode
    /// the final character of word to the one encoding final characters, and calls delegate
    /// </summary>
    /// <param name="transitionPtr">Transition pointer</param>
    /// <param name="action">Method to call on end of processing</param>
    public unsafe void ProcessToFinalTransitions(byte* transitionPtr, 
      ProcessFinalTransitionDelegate action)
    {
      ProcessToFinalTransitions(transitionPtr, null, 0, action);
    }

    public unsafe void ProcessToFinalTransitions(byte* transitionPtr, byte[] previousData,
      int previousDataCount, ProcessFinalTransitionDelegate action)
    {
      byte* data = stackalloc byte[MaxDepth];
      byte* dataPtr = data;
      byte** stack = stackalloc byte*[MaxDepth];
      byte** stackPtr = stack;
      if (previousData != null && previousDataCount > 0)
      {
        for (int i = 0; i < previousDataCount; i++)
        {
          *dataPtr++ = previousData[i];
        }
      }
      *stackPtr++ = transitionPtr;
      while (stackPtr > stack)
      {
        byte* transition = *(stackPtr - 1);
        *dataPtr++ = *transition;     // save character

        // A final transition reports the word so far. The walk still goes deeper, because longer
        // words can share this prefix.
        if (ToFinalState(transition))
        {
          if (action != null && !action(data, (int)(dataPtr - data)))
          {
            return;
          }
        }

        // follow transition, possibly to next state
        if (FollowTransitionIfValid(ref transition))
        {
          *stackPtr++ = transition;
        }
        else
        {
          // pop transitions which are last in their states, going back up in the dictionary
          while (stackPtr > stack && LastTransitionInState(*(stackPtr - 1)))
          {
            stackPtr--;
            dataPtr--;
          }
          if (stackPtr > stack)
          {
            // move to next transition in currently processing state
            dataPtr--;
            transition = *(stackPtr - 1);
            *(stackPtr - 1) = transition + 4;
          }
        }
      }
    }

    /// <summary>
    /// Combination of ProcessToTransition and ProcessFinalTransition
    /// </summary>
    /// <param name="transitionPtr"></param>
    /// <param name="processToTransition"></param>
    /// <param name="action"></param>
    public unsafe void ProcessToTransitionOrFinalTransition(byte* transitionPtr, byte processToTransition,
      ProcessFinalTransitionDelegate action)
    {
      ProcessToTransitionOrFinalTransition(transitionPtr, processToTransition, null, 0, action);
    }

    /// <summary>
    /// Combination of ProcessToTransition and ProcessFinalTransition
    /// </summary>
    /// <param name="transitionPtr"></param>
    /// <param name="processToTransition"></param>
    /// <param name="previousData"></param>
    /// <param name="previousDataCount"></param>
    /// <param name="action"></param>
    public unsafe void ProcessToTransitionOrFinalTransition(byte* transitionPtr, byte processToTransition,
      byte[] previousData, int previousDataCount, ProcessFinalTransitionDelegate action)
    {
      byte* data = stackalloc byte[MaxDepth];
      byte* dataPtr = data;
      byte** stack = stackalloc byte*[MaxDepth];
      byte** stackPtr = stack;
      if (previousData != null && previousDataCount > 0)
      {
        for (int i = 0; i < previousDataCount; i++)
        {
          *dataPtr++ = previousData[i];
        }
      }
      *stackPtr++ = transitionPtr;
      while (stackPtr > stack)
      {
        byte* transition = *(stackPtr - 1);
        bool ended = *transition == processToTransition;
        *dataPtr++ = *transition;     // save character

        // The action runs once even when both conditions hold. The separator is cut from the
        // length only when ended is true.
        if (ended || ToFinalState(transition))
        {
          int ln = (int)(dataPtr - data);
          if (action != null && !action(data, ended ? ln - 1 : ln))
          {
            return;
          }
        }

        // follow transition, possibly to next state
        if (!ended && FollowTransitionIfValid(ref transition))
        {
          *stackPtr++ = transition;
        }
        else
        {
          // pop transitions which are last in their states, going back up in the dictionary
          while (stackPtr > stack && LastTransitionInState(*(stackPtr - 1)))
          {
            stackPtr--;
            dataPtr--;
          }
          if (stackPtr > stack)
          {
            // move to next transition in currently processing state
            dataPtr--;
            transition = *(stackPtr - 1);
            *(stackPtr - 1) = transition + 4;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Debug text for a transition. It checks for null first, since the other accessors dereference
    /// the pointer.
    /// </summary>
    unsafe private string TransitionInfo(byte* transitionPtr)
    {
      if (IsValid(transitionPtr))
      {
        return string.Format("'{0}' (IsValid: {1}, ToFinalState: {2}, LastTransitionInState: {3})",
          Character(transitionPtr), IsValid(transitionPtr), ToFinalState(transitionPtr), LastTransitionInState(transitionPtr));
      }
      return "Transition not valid";
    }
  }
}
