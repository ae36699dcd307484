/*
 * Moves a UI slider back and forth each frame and turns a tap into a judgment by how near the bar
 * is to 0.5. Judge stops the bar and sends the result to one assigned stage controller, checking
 * stage 4 first and stage 1 last. The bar stays stopped until RestartSlider is called, which the
 * stage 3 and 4 controllers do when a reaction clip ends; they call StopSlider when a reaction
 * starts and when the stage ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimingSliderController : MonoBehaviour
{
    [SerializeField] private Slider timingSlider;

    /// <summary>
    /// Slider units per second; with a 0 to 1 range one sweep takes 2 s.
    /// </summary>
    [SerializeField] private float speed = 0.5f;

    [SerializeField] private Stage1Controller stage1Controller;
    [SerializeField] private Stage2Controller stage2Controller;
    [SerializeField] private Stage3Controller stage3Controller;
    [SerializeField] private Stage4Controller stage4Controller;

    /// <summary>
    /// Shared stop flag: set by Judge and StopSlider, cleared only by Start and RestartSlider.
    /// </summary>
    private bool isStopped = false;
    private float direction = 1f;

    void Start()
    {
        isStopped = false;
        direction = 1f;

        if (timingSlider != null)
        {
            timingSlider.value = 0f;
        }

        Debug.Log("スライダー開始");
    }

    void Update()
    {
        if (isStopped)
        {
            return;
        }

        if (timingSlider == null)
        {
            return;
        }

        // The step is scaled by frame time; the clamps below reverse the direction at either end
        // so the bar never overshoots.
        timingSlider.value += direction * speed * Time.deltaTime;

        if (timingSlider.value >= timingSlider.maxValue)
        {
            timingSlider.value = timingSlider.maxValue;
            direction = -1f;
        }
        else if (timingSlider.value <= timingSlider.minValue)
        {
            timingSlider.value = timingSlider.minValue;
            direction = 1f;
        }
    }

    public void Judge()
    {
        Debug.Log("Judge()呼び出し");
        if (timingSlider == null)
        {
            Debug.LogError("Timing Slider が設定されていません。");
            return;
        }

        // With all four unassigned there is no controller to receive the result.
        if (stage1Controller == null && stage2Controller == null && stage3Controller == null && stage4Controller == null)
        {
            Debug.LogError("Stage Controller が設定されていません。");
            return;
        }

        // A held bar was already judged, or the stage has ended, so a tap then scores nothing.
        if (isStopped)
        {
            return;
        }

        // Stopped before judging so the bar holds the value that was judged and further taps are
        // ignored.
        isStopped = true;

        string judgment = GetJudgment();

        Debug.Log("判定: " + judgment + " / 位置: " + timingSlider.value);

        // Checked from stage 4 down, so if more than one controller is assigned only the
        // highest-numbered one gets the judgment.
        if (stage4Controller != null)
        {
            stage4Controller.ShowJudgment(judgment);
        }
        else if (stage3Controller != null)
        {
            stage3Controller.ShowJudgment(judgment);
        }
        else if (stage2Controller != null)
        {
            stage2Controller.ShowJudgment(judgment);
        }
        else if (stage1Controller != null)
        {
            stage1Controller.ShowJudgment(judgment);
        }

    }

    public void StopSlider()
    {
        isStopped = true;
        Debug.Log("スライダー停止");
    }

    public void RestartSlider()
    {
        if (timingSlider == null)
        {
            return;
        }

        // Starts again at 0 moving upward, whatever direction the bar had when it stopped.
        timingSlider.value = 0f;
        direction = 1f;
        isStopped = false;

        Debug.Log("スライダー再開");
    }

    public float GetCurrentValue()
    {
        if (timingSlider == null)
        {
            return 0f;
        }

        return timingSlider.value;
    }

    public float CurrentValue
    {
        get
        {
            return GetCurrentValue();
        }
    }

    public string GetJudgment()
    {
        // Distance from 0.5: at 0.53 it is 0.03 (PERFECT), at 0.62 it is 0.12 (GREAT), at 0.75 it
        // is 0.25 (GOOD), at 0.9 it is 0.4 (MISS).
        float diff = Mathf.Abs(timingSlider.value - 0.5f);

        if (diff <= 0.05f)
        {
            return "PERFECT!";
        }
        else if (diff <= 0.15f)
        {
            return "GREAT!";
        }
        else if (diff <= 0.3f)
        {
            return "GOOD!";
        }
        else
        {
            return "MISS";
        }
    }
}
