/*
 * Compiles formula text and renders it back. The tests check that each listed syntax survives the
 * round trip, which input is refused, how reference limits follow the engine's settings and how a
 * copy shifts references.
 */
using System;
using NativeExcel.Formula;
using Xunit;

public class FormulaTextTests
{
    static string Text(string formula)
    {
        CompiledFormula f = new FormulaEngine().Compile(formula, 1, false);
        // With false as the last argument, a formula that cannot be read comes back as null
        // instead of raising an exception.
        return f == null ? null : f.ToString();
    }

    [Theory]
    [InlineData("SUM(A1:B2,$C$3,'My Sheet'!A1:B2,Sheet1!$A:$B,1:3,B$4)")]
    [InlineData("-2^2+3%*\"a\"\"b\"&TRUE")]
    [InlineData("IF(A1>=0,,1)")]
    [InlineData("TRUE()")]
    [InlineData("{1,2;3,-4}*_xlfn.STDEV.S(A1:A3)")]
    [InlineData("#DIV/0!")]
    [InlineData("(Rate+Data!Rate)/2.5E+3")]
    [InlineData("A1<>B1")]
    [InlineData("LOG10(A1)<=+B1")]
    public void ReadsAndRendersTheSyntax(string formula)
    {
        Assert.Equal(formula, Text(formula));
    }

    [Fact]
    public void SpacesAreDroppedAndReferencesUpperCased()
    {
        // The function name keeps its case, while cell references are upper-cased.
        Assert.Equal("sum(A1,B2)", Text(" sum( a1 , b2 ) "));
    }

    [Theory]
    [InlineData("SUM(")]
    [InlineData("1+")]
    [InlineData("\"open")]
    [InlineData("A1 B1")]
    [InlineData("{1,2;3}")]
    [InlineData("#BAD!")]
    public void TextItCannotReadGivesNullOrThrows(string formula)
    {
        Assert.Null(Text(formula));
        Assert.Throws<FormatException>(() => new FormulaEngine().Compile(formula, 1, true));
    }

    [Fact]
    public void ReferenceLimitsFollowTheSettings()
    {
        FormulaEngine engine = new FormulaEngine();
        Assert.Null(engine.Compile("XFD1048576", 1, false));
        Assert.NotNull(engine.Compile("IV65536", 1, false));
        engine.Set2007Settings();
        // Settings calls nest. After two Set2007Settings calls, one RestoreSettings still leaves
        // the larger grid in place, and only the second brings back the limit that refuses XFD1.
        engine.Set2007Settings();
        Assert.Equal("XFD1048576", engine.Compile("XFD1048576", 1, false).ToString());
        engine.RestoreSettings();
        Assert.NotNull(engine.Compile("XFD1", 1, false));
        engine.RestoreSettings();
        Assert.Null(engine.Compile("XFD1", 1, false));
    }

    [Fact]
    public void CopyMovesRelativeParts()
    {
        CompiledFormula f = new FormulaEngine().Compile("A1+$B$2+A$3+$C4+SUM(B:B,2:2)", 1, true);
        // GetCopy moves relative parts by 2 rows and 1 column: A1 becomes B3 and row 2 becomes 4,
        // while $B$2 stays. Moving up and left by one sends A1 and A$3 off the grid, so they
        // render as #REF!. The source formula is left unchanged.
        Assert.Equal("B3+$B$2+B$3+$C6+SUM(C:C,4:4)", f.GetCopy(2, 1).ToString());
        Assert.Equal("#REF!+$B$2+#REF!+$C3+SUM(A:A,1:1)", f.GetCopy(-1, -1).ToString());
        Assert.Equal("A1+$B$2+A$3+$C4+SUM(B:B,2:2)", f.ToString());
    }
}
