/*
 * Splits a whole text file, or a given string array, into tokens and hands them out in order
 * through one cursor. Adjacent separators leave empty entries, and the reads skip them. Require
 * checks the next token against an expected string, and GetFloat parses the next token as a
 * number.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive {
  public class FileReader {
    private static char[] defaultSeparators = new char[4] { ' ', '\n', '\r', '\t' };
    private int currentTok;
    private string[] tokens = new string[0];
    private System.Globalization.CultureInfo usCultureInfo = new System.Globalization.CultureInfo("en-US");
    /// <summary>
    /// The cursor stops only at the end of the array, and empty entries count until it gets there,
    /// so Eof can be false when no real token is left.
    /// </summary>
    public bool Eof => this.currentTok == this.tokens.Length;

    public string[] Tokens => this.tokens;

    public FileReader(string name, char[] separators) {
      StreamReader streamReader = new StreamReader(name);
      string text = streamReader.ReadToEnd();
      streamReader.Close();
      this.tokens = text.Split(separators);
    }

    public FileReader(string name)
      : this(name, FileReader.defaultSeparators) {
    }

    public FileReader(string[] toks) {
      this.tokens = toks;
    }

    public void Require(string s) {
      if (this.GetToken() != s)
        throw new InvalidOperationException("Expected \'" + s + "\'");
    }

    public string GetToken() {
      return this.GetToken(false);
    }

    public float GetFloat() {
      // The en-US culture makes a dot the decimal separator whatever the machine's locale is.
      return float.Parse(this.GetToken(), this.usCultureInfo);
    }

    public string GetToken(bool expectEof) {
      while (!this.Eof) {
        if (this.tokens[this.currentTok].Length > 0)
          return this.tokens[this.currentTok++];
        ++this.currentTok;
      }
      // With expectEof the end of input returns an empty string instead of throwing, so a caller
      // can stop reading cleanly.
      if (expectEof)
        return "";
      throw new InvalidOperationException("Unexpected Eof in file stream.");
    }
  }
}
