/*
 * Checks two rules with small inputs. ScoreTable keeps entries sorted by score and caps them at
 * MaxEntries, and lastIndex reports where the last checked entry landed. FileReader splits input
 * into tokens, parses floats and throws on a wrong or missing token.
 */
using System;
using System.IO;
using System.Linq;
using Explosive;
using Xunit;

namespace Explosive.Tests
{
    public class ScoreTableRules
    {
        /// <summary>
        /// Only the name and score vary between test entries. The other fields are fixed and the
        /// date is today's, so ordering can depend only on the score.
        /// </summary>
        static ScoreTable.Entry E(string name, long score)
        {
            return new ScoreTable.Entry(name, score, "1-1", "1-2", DateTime.Today);
        }

        [Fact]
        public void Entries_are_kept_highest_first_and_a_tie_goes_below_the_earlier_score()
        {
            var table = new ScoreTable(null);
            table.CheckEntry(E("a", 100));
            table.CheckEntry(E("b", 300));
            // b (300) outranks a (100), so it is inserted at the front and lastIndex reports 0.
            Assert.Equal(0, table.lastIndex);
            table.CheckEntry(E("c", 100));
            // c ties a at 100 and lands after it, giving the order b, a, c. d (200) then slots
            // between b and a.
            Assert.Equal(2, table.lastIndex);
            table.CheckEntry(E("d", 200));

            Assert.Equal(new[] { "b", "d", "a", "c" }, table.Entries.Select(e => e.name));
        }

        [Fact]
        public void A_full_table_keeps_twenty_rejects_a_lower_or_tied_score_and_drops_its_last_for_a_higher()
        {
            var table = new ScoreTable(null);
            // Fills the table with scores 1000, 990, …, 810, where p19 gets 1000 - 19 * 10 = 810.
            for (int i = 0; i < ScoreTable.MaxEntries; i++)
                table.CheckEntry(E("p" + i, 1000 - i * 10));

            Assert.False(table.CheckEntry(E("low", 5)));
            // A rejected entry leaves lastIndex at -1.
            Assert.Equal(-1, table.lastIndex);
            // 810 equals the lowest kept score, and a tie on a full table is rejected like a lower
            // score.
            Assert.False(table.CheckEntry(E("tie", 810)));

            Assert.True(table.CheckEntry(E("high", 995)));
            // 995 falls between p0 (1000) and p1 (990), so it lands at index 1. p19 is dropped,
            // which leaves p18 (820) last.
            Assert.Equal(1, table.lastIndex);
            Assert.Equal(ScoreTable.MaxEntries, table.Entries.Count);
            Assert.Equal("p18", table.Entries.Last().name);
        }
    }

    public class FileReaderRules
    {
        [Fact]
        public void Tokens_split_on_blanks_and_line_ends_and_floats_read_with_a_dot()
        {
            string path = Path.GetTempFileName();
            // Mixes CRLF, LF, a tab, a double space and an empty line to show that all of them act
            // only as separators.
            File.WriteAllText(path, "@map:\r\n\t1.5  -2\n\n@end-map");
            var reader = new FileReader(path);

            reader.Require("@map:");
            Assert.Equal(1.5f, reader.GetFloat());
            Assert.Equal(-2f, reader.GetFloat());
            Assert.Equal("@end-map", reader.GetToken());
            Assert.True(reader.Eof);
            // At the end of input, GetToken(true) returns an empty string instead of throwing as
            // the plain GetToken call does.
            Assert.Equal("", reader.GetToken(true));
            File.Delete(path);
        }

        [Fact]
        public void A_wrong_token_or_the_end_of_input_throws()
        {
            var reader = new FileReader(new[] { "@level", "x" });
            var wrong = Assert.Throws<InvalidOperationException>(() => reader.Require("@map:"));
            Assert.Equal("Expected '@map:'", wrong.Message);
            // The failed Require has already consumed "@level", so GetFloat reads "x" and fails to
            // parse it. That call also consumes its token, so the next GetToken hits the end of
            // the two-token input.
            Assert.Throws<FormatException>(() => reader.GetFloat());
            var eof = Assert.Throws<InvalidOperationException>(() => reader.GetToken());
            Assert.Equal("Unexpected Eof in file stream.", eof.Message);
        }
    }
}
