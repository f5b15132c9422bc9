/*
 * Shows typewriter-style narration on the sub-HUD layer, with the map's type value picking a
 * script. Each script coroutine builds text one character at a time through AddCharacter and
 * RemoveLastCharacter, pausing between steps. A second coroutine toggles an underscore cursor
 * every half second until finished is set. Render reads text and add_cursor every frame, so the
 * coroutines drive the display purely through these fields. Type 5 also reads a map option asset
 * and session flags, and may set a session flag.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Motivation.Entities;

[CustomEntity("Ellavio_Motivation_StyledText")]
public class StyledText: Entity
{
	public string text;
	public bool add_cursor;
	public bool finished;
	public Vector2 scale;
	public int type;

    /// <summary>
    /// Position is scaled by 6 to sub-HUD coordinates; Render subtracts the camera position times 6
    /// to match.
    /// </summary>
    public StyledText(EntityData data, Vector2 offset, EntityID id) : base((data.Position + offset) * 6)
    {
		AddTag(TagsExt.SubHUD);
		finished = false;
        add_cursor = false;
		// Only type 6 applies this scale when drawing.
		scale = Vector2.One * data.Float("scale");
        text = "";

		// Type defaults to 0. Type 0 and any unlisted value start no script, so text stays empty
		// and only the cursor blinks.
		type = data.Int("type", 0);

		switch (type)
		{
			default:
			case 0:
				break;
			case 1:
				Add(new Coroutine(Type1_Coroutine()));
				break;
			case 2:
				Add(new Coroutine(Type2_Coroutine()));
				break;
			case 3:
				Add(new Coroutine(Type3_Coroutine()));
				break;
			case 4:
				Add(new Coroutine(Type4_Coroutine()));
				break;
			case 5:
				Add(new Coroutine(Type5_Coroutine()));
				break;
			case 6:
				Add(new Coroutine(Type6_Coroutine()));
				break;
		}

		// Type 6 gets no cursor coroutine, so add_cursor stays false for it.
		if (type != 6)
		{
			Add(new Coroutine(BlinkingCursor()));
		}
	}

	/// <summary>
	/// Removes the final character by range slicing. Erasing whitespace such as a newline is
	/// silent. On empty text this does nothing, and the erase loops stop there.
	/// </summary>
	private void RemoveLastCharacter()
    {
        if (text.Length > 0)
        {
            char last = text.Last();
            text = text[..^1];
            if (!char.IsWhiteSpace(last))
            {
                Audio.Play("event:/Ellavio_Motivation/SFXs/StyledText/write");
            }
        }
    }

    /// <summary>
    /// Appending whitespace is silent, so only visible characters make the typing sound.
    /// </summary>
    private void AddCharacter(char c)
    {
        text += c.ToString();
        if (!char.IsWhiteSpace(c))
        {
            Audio.Play("event:/Ellavio_Motivation/SFXs/StyledText/write");
        }
    }

    /// <summary>
    /// Waits 0.5 s, then flips, so the cursor is shown and hidden for half a second each. Because
    /// finished is checked after each flip, the cursor is cleared within half a second of the
    /// script finishing.
    /// </summary>
    public IEnumerator BlinkingCursor()
	{
		while (!finished)
		{
			yield return 0.5f;
			add_cursor = !add_cursor;
		}

		add_cursor = false;
	}

    /// <summary>
    /// In a Monocle Coroutine, yielding a float waits that many seconds. Each phrase is typed at
    /// 0.05 s per character, and each while loop erases the whole text one character per step.
    /// </summary>
    public IEnumerator Type1_Coroutine()
	{
		yield return 5f;
		string cont1 = "Motivation.";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.05f;
		}

		yield return 5f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 4f;
		// Environment.NewLine marks the line breaks; Render splits on it for type 6.
		string cont2 = "People around me will usually" + Environment.NewLine + "tell you I lose motivation";
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.05f;
		}

		yield return 1f;
		string cont3 = Environment.NewLine + "quite quickly.";
		for (int i = 0; i < cont3.Length; i++)
		{
			AddCharacter(cont3[i]);
			yield return 0.05f;
		}

		yield return 3f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 0.5f;
		string cont2bis = "They're right.";
		for (int i = 0; i < cont2bis.Length; i++)
		{
			AddCharacter(cont2bis[i]);
			yield return 0.05f;
		}

        yield return 2f;
        string cont1bis = Environment.NewLine + "I didn't mind it.";
        for (int i = 0; i < cont1bis.Length; i++)
        {
            AddCharacter(cont1bis[i]);
            yield return 0.05f;
        }

        yield return 1f;
        string cont3bis = Environment.NewLine + "Until recently, not sure why.";
        for (int i = 0; i < cont3bis.Length; i++)
        {
            AddCharacter(cont3bis[i]);
            yield return 0.05f;
        }

        yield return 2f;
        while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 0.4f;
		string cont4 = "I started wondering why" + Environment.NewLine + "I kept giving up on each" + Environment.NewLine + "of my projects.";
		for (int i = 0; i < cont4.Length; i++)
		{
			AddCharacter(cont4[i]);
			yield return 0.05f;
		}

		yield return 1f;
		string cont5 = Environment.NewLine + "Maybe I felt like it was too" + Environment.NewLine + "big for me to finish it in" + Environment.NewLine + "a reasonable amount of...";
		for (int i = 0; i < cont5.Length; i++)
		{
			AddCharacter(cont5[i]);
			yield return 0.05f;
		}

		yield return 3f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			// This erase runs five times faster than the others, at 0.01 s per character.
			yield return 0.01f;
		}

		yield return 0.5f;
		string totheend = "time.";
		for (int i = 0; i < totheend.Length; i++)
		{
			AddCharacter(totheend[i]);
			yield return 0.05f;
		}

		yield return 2f;

		// Stops the cursor; the final word stays on screen.
		finished = true;
		yield return 1f;
		yield break;
	}

	/// <summary>
	/// Like Type 1, this script types and erases phrases. It ends with its last two lines still
	/// shown.
	/// </summary>
	public IEnumerator Type2_Coroutine()
	{
		yield return 5f;
		string cont1 = "I wanted to actually" + Environment.NewLine + "finish something.";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.05f;
		}

		yield return 2f;
		string cont1bis = Environment.NewLine + "From start to finish.";
		for (int i = 0; i < cont1bis.Length; i++)
		{
			AddCharacter(cont1bis[i]);
			yield return 0.05f;
		}

		yield return 1f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 2f;
		string cont2 = "I never had" + Environment.NewLine + "any original ideas.";
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.05f;
		}

		yield return 1f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 2f;
		string cont2bis = "Without realising it,";
        for (int i = 0; i < cont2bis.Length; i++)
        {
            AddCharacter(cont2bis[i]);
            yield return 0.05f;
        }

        yield return 0.5f;
        string cont3 = Environment.NewLine + "I copied anything I saw.";
        for (int i = 0; i < cont3.Length; i++)
        {
            AddCharacter(cont3[i]);
            yield return 0.05f;
        }

        yield return 2f;

        finished = true;
        yield break;
    }

	/// <summary>
	/// The third script shortens its second erase to 0.03 s per character and leaves the last
	/// phrase on screen.
	/// </summary>
	public IEnumerator Type3_Coroutine()
	{
		yield return 5f;
		string cont1 = "When I was finally happy" + Environment.NewLine + "with what I've made";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.05f;
		}

		yield return 2f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 1f;
		string cont2 = "I saw what others did" + Environment.NewLine + "and lost motivation.";
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.05f;
		}

		yield return 3f;
		string cont3 = Environment.NewLine + "My projects always lacked something.";
        for (int i = 0; i < cont3.Length; i++)
        {
            AddCharacter(cont3[i]);
            yield return 0.05f;
        }

        yield return 3f;
        while (text.Length > 0)
        {
            RemoveLastCharacter();
            yield return 0.03f;
        }

        yield return 2f;
        string cont4 = "My projects did not" + Environment.NewLine + "have any perspective at all.";
        for (int i = 0; i < cont4.Length; i++)
        {
            AddCharacter(cont4[i]);
            yield return 0.05f;
        }

        yield return 3f;
        finished = true;
        yield break;
    }

	/// <summary>
	/// Starts after 3 s rather than 5 s; otherwise it follows the same type-then-erase pattern.
	/// </summary>
	public IEnumerator Type4_Coroutine()
	{
		yield return 3f;
		string cont1 = "And when, finally, I" + Environment.NewLine + "had a brand new idea";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.05f;
		}

		yield return 2f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 2f;
		string cont2 = "I just couldn't do it." + Environment.NewLine + "I could not bring myself" + Environment.NewLine + "to create it.";
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.05f;
		}

		yield return 2f;
		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 2f;
		string cont3 = "I had this unexplicable" + Environment.NewLine + "weight I couldn't brush off.";
        for (int i = 0; i < cont3.Length; i++)
        {
            AddCharacter(cont3[i]);
            yield return 0.05f;
        }

        yield return 3f;

        finished = true;
        yield break;
    }

	/// <summary>
	/// Prints a console-style log, then branches first on a map option asset and then on four
	/// session flags.
	/// </summary>
	public IEnumerator Type5_Coroutine()
	{
		yield return 6f;
		string cont1 = ">>>";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.01f;
		}

		yield return 2f;

		string cont2 = " check_anomalies" + Environment.NewLine + Environment.NewLine;
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.03f;
		}

		yield return 1f;

		string cont3 = "Accessing Assets/Ellavio/Motivation/map_options.txt ..." + Environment.NewLine;

        for (int i = 0; i < cont3.Length; i++)
        {
            AddCharacter(cont3[i]);
            yield return 0.01f;
        }

        yield return 2f;

		bool patch_anomalies = false;

        // If the asset is missing, patch_anomalies stays false and the flag-checking branch runs.
        if (Everest.Content.TryGet("Assets/Ellavio/Motivation/map_options", out ModAsset file))
        {
            // Rewinds to the start in case the stream was already read.
            file.Stream.Position = 0L;
            using StreamReader stream_reader = new(file.Stream);
            // Splitting on both CRLF and LF handles either line ending.
            string[] input = stream_reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			for (int i = 0; i < input.Length; i++)
			{
				string[] key_value = input[i].Split("=");

                // Matching is exact and case-sensitive, so a line with spaces around the '=' does
                // not count.
                if (key_value[0] == "PatchAnomalies" && key_value[1] == "true")
                {
                    patch_anomalies = true;
                }
            }
        }

		// With the option on, the script prints its message and finishes without looking at
		// session flags.
		if (patch_anomalies)
		{
			string cont4 = "Key \"PatchAnomalies\" is set to true.";
			for (int i = 0; i < cont4.Length; i++)
			{
				AddCharacter(cont4[i]);
				yield return 0.03f;
			}

			yield return 1.5f;

			string cont5 = " No anomalies" + Environment.NewLine + "has been found by the play#$$*¨^^//...?,,§##~$*¨^^//...?,,§#$$*¨^^//";

			for (int i = 0; i < cont5.Length; i++)
			{
				AddCharacter(cont5[i]);
                yield return 0.03f;
            }

			finished = true;
			yield break;
        }

        string cont4_alternate = "Key \"PatchAnomalies\" is set to ..";
        for (int i = 0; i < cont4_alternate.Length; i++)
        {
            AddCharacter(cont4_alternate[i]);
            yield return 0.03f;
        }

        yield return 1.5f;

        string cont5_alternate = " false ?";
        for (int i = 0; i < cont5_alternate.Length; i++)
        {
            AddCharacter(cont5_alternate[i]);
            yield return 0.03f;
        }

        yield return 1f;

        string cont6_alternate = Environment.NewLine + "Checking if all anomalies have been found ...";
        for (int i = 0; i < cont6_alternate.Length; i++)
        {
            AddCharacter(cont6_alternate[i]);
            yield return 0.03f;
        }

        yield return 4f;

		Session session = SceneAs<Level>().Session;

		// All four session flags must be set; if any one is missing, the second message runs.
		bool all_flags_true = session.GetFlag("Ch1_Ellavio_Motivation_Flag2Code") && session.GetFlag("Ch1_Ellavio_Motivation_Flag4Code") && session.GetFlag("Ch1_Ellavio_Motivation_Flag6Code") && session.GetFlag("Ch1_Ellavio_Motivation_Flag8Code");

		if (all_flags_true)
		{
            string cont7_alternate = Environment.NewLine + "All anomalies found.";
            for (int i = 0; i < cont7_alternate.Length; i++)
            {
                AddCharacter(cont7_alternate[i]);
                yield return 0.03f;
            }

            yield return 4f;

			// Sets the session flag for other map logic. Neither this branch nor the one below
			// sets finished, so the cursor keeps blinking.
			session.SetFlag("Ellavio_Motivation_AccessTrueEnding");

			yield break;
        }

        string cont7_alternate2 = Environment.NewLine + "At least one anomalie hasn't been found.";
        for (int i = 0; i < cont7_alternate2.Length; i++)
        {
            AddCharacter(cont7_alternate2[i]);
            yield return 0.03f;
        }

        yield break;
    }

	/// <summary>
	/// Mostly types at 0.03 s per character and slows to 0.09 s for the last phrase. Render centers
	/// this type's text.
	/// </summary>
	public IEnumerator Type6_Coroutine()
	{
		yield return 5f;
		string cont1 = "While Motivation is important,";
		for (int i = 0; i < cont1.Length; i++)
		{
			AddCharacter(cont1[i]);
			yield return 0.05f;
		}

		yield return 2f;

		string cont2 = Environment.NewLine + "it doesn't make up for everything.";
		for (int i = 0; i < cont2.Length; i++)
		{
			AddCharacter(cont2[i]);
			yield return 0.05f;
		}

		yield return 2f;

		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 1f;

		string cont3 = "I know more than anyone" + Environment.NewLine + "how fast a project can turn into boredom.";
		for (int i = 0; i < cont3.Length; i++)
		{
			AddCharacter(cont3[i]);
			yield return 0.03f;
		}

		yield return 2f;

		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 1f;

		string cont4 = "But try to finish something.";
		for (int i = 0; i < cont4.Length; i++)
		{
			AddCharacter(cont4[i]);
			yield return 0.03f;
		}

		yield return 2f;

		string cont5 = Environment.NewLine + "It doesn't have to be the next big thing.";
		for (int i = 0; i < cont5.Length; i++)
		{
			AddCharacter(cont5[i]);
			yield return 0.03f;
		}

		yield return 2f;

		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 1f;

		string cont6 = "And if you end up not liking it..";
		for (int i = 0; i < cont6.Length; i++)
		{
			AddCharacter(cont6[i]);
			yield return 0.03f;
		}

		yield return 4f;

		string cont7 = Environment.NewLine + "That's okay.";
		for (int i = 0; i < cont7.Length; i++)
		{
			AddCharacter(cont7[i]);
			yield return 0.03f;
		}

		yield return 3f;

		while (text.Length > 0)
		{
			RemoveLastCharacter();
			yield return 0.05f;
		}

		yield return 3f;

		string cont8 = "You're still one step ahead" + Environment.NewLine + "from your old self.";
		for (int i = 0; i < cont8.Length; i++)
		{
			AddCharacter(cont8[i]);
			yield return 0.09f;
		}

		yield return 2f;

		finished = true;
        yield break;
    }

	public override void Render()
	{
		base.Render();

		// The cursor is drawn as a trailing underscore on the same text.
		string txt = text + (add_cursor ? "_" : "");
        if (type == 6)
        {
			string[] lines = txt.Split(Environment.NewLine);
            Vector2 total_height = ActiveFont.Measure(txt);
            float line_height = total_height.Y / lines.Length;
            for (int i = 0; i < lines.Length; i++)
            {
                Vector2 line_scale = ActiveFont.Measure(lines[i]) * scale;
                // The camera position is floored and scaled by 6, matching the constructor's
                // conversion of Position to sub-HUD coordinates.
                Vector2 pos = Position - Calc.Floor(SceneAs<Level>().Camera.Position) * 6f;
                pos.X -= line_scale.X / 2f;
                pos.Y -= (total_height.Y / 2f) - line_height * i;

                ActiveFont.DrawEdgeOutline(lines[i], pos, Vector2.Zero, Vector2.One * scale, Color.Black, 0f, Color.White, 1f, Color.White);
            }
        } else
		{
            Vector2 pos = Position - Calc.Floor(SceneAs<Level>().Camera.Position) * 6f;
            // Other types draw anchored at the top left of Position with unit scale, ignoring the
            // scale field.
            ActiveFont.DrawEdgeOutline(txt, pos, Vector2.Zero, Vector2.One, Color.Black, 0f, Color.White, 1f, Color.White);
        }
    }


}
