/*
 * A board tile that tracks local and remote selection, shows that state by swapping its background
 * sprites, and reports clicks to the scene controller. Awake caches the renderers under the
 * "Background" and "Pokemon" children. SetBackgroundSprite has to run before any touch or reset,
 * because those paths reuse the sprites it loads. A click toggles local selection and sends it
 * with SendTouch, while RemoteTouch applies the other side's state and greys the tile. The static
 * Freeze flag blocks clicks on every tile from press until release.
 */
using UnityEngine;

public class PokemonBlockController : MonoBehaviour
{
    private Sprite _touchedBackgroundSprite;
    private Sprite _normalBackgroundlSprite;
    private Sprite _highlightBackgroundSprite;
    private Sprite _normalBottomSprite;
    private Sprite _normalRightSprite;

    private SpriteRenderer _backgroundSpriteRenderer;
    private SpriteRenderer _bottomSpriteRenderer;
    private SpriteRenderer _rightSpriteRenderer;

    private bool _isTouch;
    private bool _isRemoteTouch;

    private SpriteRenderer _pokemonSpriteRenderer;
    private PlaySceneController _playSceneController;

    public Sprite GreyBackgroundSprite;
    public Sprite GreyBottomSprite;
    public Sprite GreyRightSprite;

    /// <summary>
    /// Shared by all blocks: set on mouse down and cleared on mouse up, so only one press is
    /// handled at a time.
    /// </summary>
    public static bool Freeze;

    /// <summary>
    /// Grid coordinates sent with each touch message and shifted by Move.
    /// </summary>
    public Point Position { get; set; }

    private void Awake()
    {
        var background = transform.Find("Background").gameObject;
        _backgroundSpriteRenderer = background.GetComponent<SpriteRenderer>();
        _bottomSpriteRenderer = background.transform.Find("Bottom").GetComponent<SpriteRenderer>();
        _rightSpriteRenderer = background.transform.Find("Right").GetComponent<SpriteRenderer>();

        var pokemon = transform.Find("Pokemon").gameObject;
        _pokemonSpriteRenderer = pokemon.GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        _playSceneController = GameObject.FindGameObjectWithTag("GameController").GetComponent<PlaySceneController>();
    }

    private void OnMouseDown()
    {
        // A tile held by the remote side cannot be picked locally, and a press during Freeze is
        // ignored without toggling.
        if (Freeze || _isRemoteTouch)
            return;
        Freeze = true;
        _isTouch = !_isTouch;
        _backgroundSpriteRenderer.sprite = _isTouch ? _touchedBackgroundSprite : _normalBackgroundlSprite;
        _playSceneController.SendTouch(Position.X, Position.Y, _isTouch);
        // In a remote game only the message is sent; the scene controller's add, check and remove
        // calls are skipped.
        if (_playSceneController.IsRemoteGame)
            return;
        if (_isTouch)
        {
            _playSceneController.AddTouchedPokemon(this);
            _playSceneController.CheckTouchedPokemon();
        }
        else
            _playSceneController.RemoveTouchedPokemon(this);
    }

    /// <summary>
    /// Returns false only outside a remote game when the tile is already selected locally, which
    /// rejects the remote touch. In a remote game touchState is applied as given and local
    /// selection is cleared.
    /// </summary>
    public bool RemoteTouch(bool touchState)
    {
        if (_playSceneController.IsRemoteGame)
        {
            _isRemoteTouch = touchState;
            _isTouch = false;
            if (_isRemoteTouch)
                SetGreySprite();
            else
                ResetRemotePokemonState();
            return true;
        }

        // Outside a remote game touchState is not read; the remote flag simply toggles.
        if (!_isTouch)
        {
            _isRemoteTouch = !_isRemoteTouch;
            if (_isRemoteTouch)
                SetGreySprite();
            else
                ResetRemotePokemonState();
            if (_isRemoteTouch)
            {
                _playSceneController.AddRemoteTouchedPokemon(this);
                _playSceneController.CheckRemoteTouchedPokemon();
            }
            else
                _playSceneController.RemoveRemoteTouchedPokemon(this);
            return true;
        }
        return false;
    }

    private void OnMouseUp()
    {
        Freeze = false;
    }

    public void SetBackgroundSprite(string folder)
    {
        // The touched and highlight states both load the same "selected" sprite.
        _touchedBackgroundSprite = Resources.Load<Sprite>(folder + "/selected");
        _highlightBackgroundSprite = Resources.Load<Sprite>(folder + "/selected");
        _normalBackgroundlSprite = Resources.Load<Sprite>(folder + "/normal");
        _normalBottomSprite = Resources.Load<Sprite>(folder + "/bottom");
        _normalRightSprite = Resources.Load<Sprite>(folder + "/right");
        _backgroundSpriteRenderer.sprite = _normalBackgroundlSprite;
        _bottomSpriteRenderer.sprite = _normalBottomSprite;
        _rightSpriteRenderer.sprite = _normalRightSprite;
    }

    public void SetGreySprite()
    {
        _backgroundSpriteRenderer.sprite = GreyBackgroundSprite;
        _bottomSpriteRenderer.sprite = GreyBottomSprite;
        _rightSpriteRenderer.sprite = GreyRightSprite;
    }

    public void SetOrderInLayer(int order)
    {
        // Only the bottom and right edge renderers take the order; the background and pokemon
        // renderers keep theirs.
        _rightSpriteRenderer.sortingOrder = _bottomSpriteRenderer.sortingOrder = order;
    }

    public void ResetPokemonState()
    {
        // Also clears the remote flag and restores the normal sprites, then drops local selection.
        ResetRemotePokemonState();
        _isTouch = false;
    }

    public void ResetRemotePokemonState()
    {
        _backgroundSpriteRenderer.sprite = _normalBackgroundlSprite;
        _bottomSpriteRenderer.sprite = _normalBottomSprite;
        _rightSpriteRenderer.sprite = _normalRightSprite;
        _isRemoteTouch = false;
    }

    public void SetPokemon(int index, Sprite sprite)
    {
        _pokemonSpriteRenderer.sprite = sprite;
    }

    public void Move(int deltaX, int deltaY)
    {
        // Adds the delta through Point's + operator.
        Position += new Point(deltaX, deltaY);
    }

    public void HighlightPokemon()
    {
        _backgroundSpriteRenderer.sprite = _highlightBackgroundSprite;
    }

    public void UnhighlightPokemon()
    {
        _backgroundSpriteRenderer.sprite = _normalBackgroundlSprite;
    }
}
