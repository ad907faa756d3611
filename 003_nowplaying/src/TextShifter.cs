/*
 * Scrolls a string for a narrow display. Text longer than 10 characters is rotated one character
 * left on each GetNextShift call, with a run of spaces appended as a gap. Shorter, empty or null
 * text is returned unchanged.
 */
namespace now_playing;

public class TextShifter
{
    private const string CarouselSpaces = "        ";
    private string _text;
    private string _textWithSpaces;
    private int _shift;

    public TextShifter() { }
    public TextShifter(string text)
    {
        _text = text;
        _textWithSpaces = text + CarouselSpaces;
        _shift = 0;
    }

    public string Text() => _text;

    public string GetNextShift()
    {
        if (string.IsNullOrEmpty(_text))
            return _text;

        if (_text.Length <= 10)
            return _text;
        
        // Perform the shift
        var partToMove = _textWithSpaces.Substring(_shift, _textWithSpaces.Length - _shift);
        var remainingPart = _textWithSpaces.Substring(0, _shift);
        // For example, with ABCDEFGHIJK the first call returns the text plus the gap, and the next
        // returns BCDEFGHIJK, then the gap, then A. The modulo wraps the shift back to 0 after a
        // full cycle.
        _shift = (_shift + 1) % _textWithSpaces.Length;

        return partToMove + remainingPart;
    }
}
