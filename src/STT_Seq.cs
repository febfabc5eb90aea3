/*
 * Shows a phrase from TelevisionGenerator's text tables on a text mesh. It either shows the whole
 * line at once or one word at a time, and slides the text from a start point through a center
 * point to an end point while a shader scale eases between values. Generate rolls the layout from
 * the channel's shared random stream and picks the mode. Update then advances currentTime on each
 * unpaused frame and steps to the next word whenever a word's slot of wordTime runs out. It also
 * publishes currentTime / wordTime as the scene's wordTimeNormalized, which other scene things
 * read to keep in time with the words.
 */
using UnityEngine;

public class STT_Seq : SceneThing {
    public TextMesh text;
    public Renderer textRenderer;
    public Transform textBackground;
    int currentPhrasePos;
    int phraseLength;
    float wordTime;
    public int maxF;
    public int Ftot;
    Vector3 tr;
    Vector3 startPos;
    Vector3 midPos;
    Vector3 endPos;
    float startScale;
    float endScale;
    bool fullPhrase;
    bool adjustSize;
    float midPause;
    public override void Generate() {
        // Every draw here advances the channel's shared stream, so the order of these calls fixes
        // every later value drawn for the same seed.
        fullPhrase = channelRandom.NextDouble() < 0.5;
        adjustSize = channelRandom.NextDouble() < 0.5;
        text.fontSize = channelRandom.Next(20, 32);

        tr = channelRandom.Direction();

        Vector3 centerPos = position + Vector3.up * channelRandom.Range(-0.125f, 0.125f);
        //Make sure its at the top of the depth trash
        centerPos.z++;

        if (!fullPhrase) {

            // Half the time the text starts at scale 1. Otherwise it starts at a Range(0, 10)
            // draw, and Update eases it back to 1 by the time it reaches the center.
            startScale = channelRandom.NextDouble() < 0.5 ? 1 : channelRandom.Range(0, 10);
            endScale = channelRandom.NextDouble() < 0.5 ? 1 : channelRandom.Range(0, 10);

            phraseLength = TelevisionGenerator.televisionTextPhrases[televisionScene.phraseIndex].Length;

            // wordTime is the slot each word gets. For example, an 8 second scene with a 4-word
            // phrase gives each word 2 seconds.
            wordTime = televisionScene.sceneLength / phraseLength;

            currentPhrasePos = 0;
            text.text = TelevisionGenerator.televisionTextPhrases[televisionScene.phraseIndex][currentPhrasePos];

            // The word travels along the random direction tr, from centerPos + tr to centerPos -
            // tr. The z of both ends is put back to centerPos.z so the text stays on the raised
            // depth plane.
            startPos = centerPos + tr;
            startPos.z = centerPos.z;

            endPos = centerPos - tr;
            endPos.z = centerPos.z;

            midPos = centerPos;

            // midPause widens a rest at the center (see the trace in Update).
            midPause = channelRandom.NextFloat();
        }
        else {
            startScale = 1;
            endScale = 1;
            midPause = 0;
            text.text = TelevisionGenerator.televisionTextFullPhrases[televisionScene.phraseIndex];
            phraseLength = TelevisionGenerator.televisionTextFullPhrases[televisionScene.phraseIndex].Length;

            text.fontSize = channelRandom.Next(28, 46);

            // The slide runs along the channel's right axis by one unit per ten characters, and
            // phraseLength is an int, so the division truncates. For example, 25 characters give 2
            // units, and under 10 characters give none, which leaves the text still.
            tr = televisionChannel.transform.right * (phraseLength / 10);

            startPos = centerPos + tr;
            startPos.z = centerPos.z;

            endPos = centerPos - tr;
            endPos.z = centerPos.z;

            midPos = centerPos;


            // One slot covers the whole scene, so the slide runs once per scene.
            wordTime = televisionScene.sceneLength;
        }

        isGenerated = true;
    }

    public override void Reset() {
        // Only word mode has a position to rewind. Position and scale come from currentTime, which
        // StartThing zeroes.
        if (!fullPhrase) {
            currentPhrasePos = 0;
            text.text = TelevisionGenerator.televisionTextPhrases[televisionScene.phraseIndex][currentPhrasePos];
        }
    }

    void Update() {
        if (!televisionChannel.paused) {
            televisionScene.wordTimeNormalized = currentTime / wordTime;
            // Sizes the background to the rendered text bounds plus a 25% margin.
            textBackground.localScale = textRenderer.bounds.size * 1.25f;
            if (!fullPhrase) {
                if (currentTime > wordTime) {
                    currentTime = 0;
                    currentPhrasePos++;


                    // The clamp keeps the last word showing once the index passes the end. For
                    // example, a 3-word phrase stays on its third word from the fourth step on.
                    text.text = TelevisionGenerator.televisionTextPhrases[televisionScene.phraseIndex][Mathf.Clamp(currentPhrasePos, 0, phraseLength - 1)];

                    // Font size is Ftot divided by the word's length, capped at maxF and floored
                    // at 14. For example, with Ftot 200 and maxF 40, a 4-letter word gets 40 (down
                    // from 50) and a 10-letter word gets 20.
                    if (adjustSize) {
                        //Adjust word font size
                        text.fontSize = Mathf.Max(14, Mathf.Min(maxF, Ftot / Mathf.Max(1, text.text.Length)));
                    }
                }
            }
            // pos1 finishes at wordTime/(2+midPause) and pos2 starts at wordTime/(2-midPause).
            // With midPause 0.5, the text reaches the center at 0.4 of the slot, rests there, and
            // leaves it at about 0.667. With midPause 0, it turns straight round at the halfway
            // mark.
            float pos1 = Mathf.InverseLerp(0, wordTime / (2 + midPause), currentTime);
            float pos2 = Mathf.InverseLerp(wordTime / (2 - midPause), wordTime, currentTime);

            text.transform.position = Vector3.Lerp(startPos, midPos, pos1);

            // This lerp starts from the first result. Because pos1 is already 1 when pos2 begins
            // to rise, this leg runs from midPos to endPos.
            text.transform.position = Vector3.Lerp(text.transform.position, endPos, pos2);

            float scale = Mathf.Lerp(startScale, 1, pos1);
            scale = Mathf.Lerp(scale, endScale, pos2);

            textRenderer.material.SetFloat("_Scale", scale);

            // In word mode the background follows the moving word. A full phrase keeps the
            // background pinned at the center.
            if (!fullPhrase) {
                textBackground.transform.position = text.transform.position;
            }
            else {
                textBackground.transform.position = midPos;
            }



            // The time advances after drawing, so the first frame shows the text at startPos with
            // startScale.
            currentTime += Time.deltaTime;
        }
    }
}
