/*
 * Builds a card sprite by flattening every active SpriteRenderer under m_mergeInput into one
 * texture the size of the background sprite's texture, then hands it with the card name to
 * m_activePaintData. SetupCardSprite first shows only the point objects whose flags are marked,
 * which decides which renderers take part, and then runs Create.
 */
using UnityEngine;

public class SpriteMerge : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform m_mergeInput;
    [SerializeField] private GameObject[] m_points;
    [SerializeField] private Sprite m_bgTexture;
    [SerializeField] private PaintDataVar m_activePaintData;
    public void SetupCardSprite(CardMarkingData.Points markedPoints, string cardName)
    {
        if(markedPoints != CardMarkingData.Points.None)
        {
            // Point i is shown only when the flag PointFromIndex(i) is set.
            for(int i = 0; i < m_points.Length; ++i)
                m_points[i].SetActive(markedPoints.HasFlag(CardMarkingData.PointFromIndex(i)));
        }
        else
        {
            for(int i = 0; i < m_points.Length; ++i)
                m_points[i].SetActive(false);
        }
        // Toggling must come first: GetComponentsInChildren skips inactive objects, so hidden
        // points are left out of the merge.
        Create(cardName);
    }

    public void Create(string saveCard)
    {
        Vector2Int texSize = new Vector2Int(m_bgTexture.texture.width, m_bgTexture.texture.height);

        SpriteRenderer[] allSprites = m_mergeInput.GetComponentsInChildren<SpriteRenderer>();

        if(allSprites.Length == 0)
        {
            Debug.Log("No SpriteRenderers found for SpriteMerge!");
            return;
        }

        Texture2D finalImage = new Texture2D(texSize.x, texSize.y, TextureFormat.ARGB32, false);
        finalImage.filterMode = FilterMode.Point;
        Color[] finalPixels = finalImage.GetPixels();

        for (int i = 0; i < finalPixels.Length; i++)
        {
            finalPixels[i] = Color.clear;
        }

        int finalWidth = finalImage.width;

        // Renderers are painted in hierarchy order, so later ones cover earlier ones; each
        // sprite's whole texture is read, so it must be readable, and it is placed from the
        // bottom-left corner.
        for(int i = 0; i < allSprites.Length; ++i)
        {
            SpriteRenderer render = allSprites[i];

            int width = render.sprite.texture.width;
            Color[] pixels = render.sprite.texture.GetPixels();

            for(int j = 0; j < pixels.Length; ++j)
            {
                Color sprPixel = pixels[j];

                // Example: with a 64-pixel-wide source, j = 130 gives x = 2, y = 2 and pos = 2 + 2
                // × finalWidth; columns past finalWidth and rows past the top are dropped.
                int x = j % width;
                int y = j / width;

                int pos = x + y * finalWidth;

                if(x < finalWidth && pos >= 0 && pos < finalPixels.Length)
                {
                    Color finalPix = finalPixels[pos];

                    // Over an empty pixel the source is copied as is; otherwise it is blended over
                    // it, so a half-transparent source over an opaque pixel gives alpha 0.5 + 0.5
                    // × 1 = 1.
                    if(finalPix.a > 0)
                    {
                        float sprA = sprPixel.a;
                        float finA = 1f - sprPixel.a;
                        float totalA = sprA + finA * finalPix.a;

                        Color finalColor = sprPixel * sprA + finalPix * finalPix.a * finA;
                        finalColor.a = totalA;

                        sprPixel = finalColor;
                    }
                    finalPixels[pos] = sprPixel;
                }
            }
        }

        finalImage.SetPixels(finalPixels);
        finalImage.Apply();

        Sprite finalSprite = Sprite.Create(finalImage, new Rect(0.0f, 0.0f, finalImage.width, finalImage.height), new Vector2(0.5f, 0.5f), 100.0f);
        finalSprite.name = saveCard;

        m_activePaintData.value.SetValue(saveCard, finalSprite);
    }
}
