/*
 * Keeps a label's prefix, description, label file id, id, name and full "id=text" line in step,
 * each stored as a TextParameter registered with the base group. Changes to the camel-text model,
 * the prefix, the generator name or the id pattern run UpdateResult, which rebuilds the id through
 * the selected generator and then rebuilds the name and line from it. Edits to the line or the
 * name are parsed back so the other values follow them. Changes to these six parameters are
 * re-raised as public events. Per-language texts added by LoadLabelFiles are paired with the
 * current id in GetAxLabels.
 */
using LabelCreator.D365;
using LabelCreator.LabelCreatorServices;
using LabelCreator.LabelIdGenerator;
using LabelCreator.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Models
{
  public class LabelCreatorModel : TextParameterGroup, ILabelCreatorModel
  {
    /// <summary>
    /// Default value handed to the generator as "LabelIdPattern"; read as a regular expression it
    /// matches any character other than an ASCII letter or a space.
    /// </summary>
    private const string DefaultPattern = "[^a-zA-Z ]";
    private readonly TextParameter labelPrefix;
    private readonly TextParameter description;
    private readonly TextParameter labelFileId;
    private readonly TextParameter labelResult;
    private readonly TextParameter labelName;
    private readonly TextParameter labelId;
    /// <summary>
    /// Keys are stored upper-cased and compared case-insensitively, so "en-us" and "EN-US" share
    /// one entry.
    /// </summary>
    private readonly Dictionary<string, TextParameter> labelTextLanguages = new Dictionary<string, TextParameter>(StringComparer.OrdinalIgnoreCase);
    private string labelIdPattern = DefaultPattern;
    private const string DefaultGeneratorName = "LabelIdGeneratorAuto";
    /// <summary>
    /// Must equal the runtime class name of the generator, because GetLabelIdGenerator compares it
    /// with GetType().Name.
    /// </summary>
    private string labelIdGeneratorName = DefaultGeneratorName;
    private bool isLastLabelSerial;
    public bool EnableLabelsSave { get; set; } = true;

    public CamelTextTransformationModel CamelTextTransformationModel { get; }

    public LabelCreatorModel(IServiceProvider serviceProvider)
    {
      this.CamelTextTransformationModel = serviceProvider.GetRequiredService<CamelTextTransformationModel>();
      this.CamelTextTransformationModel.ResultChanged += this.CamelTextResultChanged;
      this.CamelTextTransformationModel.TextChanged += this.CamelTextTextChanged;

      this.labelPrefix = new TextParameter("LabelPrefix", this.OnLabelPrefixChanged) { KeepHistory = true };
      this.description = new TextParameter("Description", this.OnDescriptionChanged) { KeepHistory = true };
      this.labelFileId = new TextParameter("LabelFileId", OnLabelFileIdChanged);
      this.labelResult = new TextParameter("LabelResult", OnLabelLineChanged);
      this.labelName = new TextParameter("LabelName", OnLabelNameChanged);
      this.labelId = new TextParameter("LabelId", OnLabelIdChanged);

      // History events pass on the parameter as sender, while text-change events below pass this
      // model.
      this.labelPrefix.ComboDataChanged += (sender) => this.LabelPrefixHistoryChanged?.Invoke(sender);
      this.labelFileId.ComboDataChanged += (sender) => this.LabelFileIdHistoryChanged?.Invoke(sender);
      this.description.ComboDataChanged += (sender) => this.DescriptionHistoryChanged?.Invoke(sender);

      this.labelFileId.TextLoaded += (sender, text) => this.LabelFileIdLoaded?.Invoke(sender, text);

      this.AddTextParameter(this.labelPrefix);
      this.AddTextParameter(this.description);
      this.AddTextParameter(this.labelFileId);
      this.AddTextParameter(this.labelResult);
      this.AddTextParameter(this.labelName);
      this.AddTextParameter(this.labelId);
    }

    /// <summary>
    /// Any change to the camel text or its result recomputes the id, the name and the line.
    /// </summary>
    private void CamelTextTextChanged(object sender, string oldText, string newText)
    {
      this.UpdateResult();
    }

    private void CamelTextResultChanged(object sender, string oldValue, string newValue)
    {
      this.UpdateResult();
    }

    private void OnLabelPrefixChanged(object sender, string oldValue, string newValue)
    {
      this.LabelPrefixChanged?.Invoke(this, oldValue, newValue);
      this.UpdateResult();
    }

    /// <summary>
    /// The id must be rebuilt first, because the name and the line are both derived from LabelId.
    /// </summary>
    private void UpdateResult()
    {
      this.UpdateLabelId();
      this.UpdateLabelName();
      this.UpdateLabelLine();
    }

    public event TextChangedHandler LabelFileIdChanged;
    public event TextChangedHandler LabelPrefixChanged;
    public event TextChangedHandler DescriptionChanged;
    public event TextChangedHandler LabelLineChanged;
    public event TextChangedHandler LabelNameChanged;
    public event TextChangedHandler LabelIdChanged;

    public event TextLoadedHandler LabelFileIdLoaded;

    public event HistoryChangedHandler LabelPrefixHistoryChanged;
    public event HistoryChangedHandler LabelFileIdHistoryChanged;
    public event HistoryChangedHandler DescriptionHistoryChanged;
    public event BoolValueChangedHandler IsLastLabelSerialChanged;

    public string LabelIdPattern
    {
      get
      {
        return this.labelIdPattern;
      }
      set
      {
        this.SetLabelIdPattern(value);
      }
    }

    public string LabelIdGeneratorName
    {
      get
      {
        return this.labelIdGeneratorName;
      }
      set
      {
        this.SetLabelIdGeneratorName(value);
      }
    }

    public ILabelIdGenerator LabelIdGenerator { get; set; }

    public string LabelFileId
    {
      get
      {
        return this.labelFileId.TextValue;
      }
      set
      {
        this.labelFileId.TextValue = value;
      }
    }

    public string LabelPrefix
    {
      get
      {
        return this.labelPrefix.TextValue;
      }
      set
      {
        this.labelPrefix.TextValue = value;
      }
    }

    public string Description
    {
      get
      {
        return this.description.TextValue;
      }
      set
      {
        this.description.TextValue = value;
      }
    }

    public string LabelLine
    {
      get
      {
        return this.labelResult.TextValue;
      }
      set
      {
        this.labelResult.TextValue = value;
      }
    }

    public string LabelName
    {
      get
      {
        return this.labelName.TextValue;
      }
      set
      {
        this.labelName.TextValue = value;
      }
    }

    public string LabelId
    {
      get
      {
        return this.labelId.TextValue;
      }
      set
      {
        this.labelId.TextValue = value;
      }
    }

    public bool IsLastLabelSerial
    {
      get
      {
        return this.isLastLabelSerial;
      }
      set
      {
        this.SetIsLastLabelSerial(value);
      }
    }

    public IEnumerable<string> LabelPrefixHistory => this.labelPrefix.History;

    public IEnumerable<string> LabelFileIdHistory => this.labelFileId.History;
    public IEnumerable<string> DescriptionHistory => this.description.History;
    /// <summary>
    /// When unset, the generator receives 0 as "CurrentIndex".
    /// </summary>
    public Func<int> MaxLabelIndex { get; set; }

    /// <summary>
    /// Reuses the cached generator only while its class name matches LabelIdGeneratorName. For
    /// example, after the name changes from "LabelIdGeneratorAuto" to another value, the old
    /// instance no longer matches and the factory builds a new one.
    /// </summary>
    private ILabelIdGenerator GetLabelIdGenerator()
    {
      if (this.LabelIdGenerator == null || this.LabelIdGenerator.GetType().Name != this.LabelIdGeneratorName)
      {
        this.LabelIdGenerator = LabelIdGeneratorFactory.CreateInstanceByParameter(string.IsNullOrEmpty(this.LabelIdGeneratorName) ? DefaultGeneratorName : this.LabelIdGeneratorName);
      }
      return this.LabelIdGenerator;
    }

    /// <summary>
    /// Setting the current non-empty name again does nothing. A null or empty value falls back to
    /// the default name. Clearing LabelIdGenerator forces GetLabelIdGenerator to rebuild it before
    /// the result is recomputed.
    /// </summary>
    private void SetLabelIdGeneratorName(string value)
    {
      if (!string.IsNullOrEmpty(this.labelIdGeneratorName) && string.Equals(this.labelIdGeneratorName, value))
      {
        return;
      }
      if (string.IsNullOrEmpty(value))
      {
        this.labelIdGeneratorName = DefaultGeneratorName;
      }
      else
      {
        this.labelIdGeneratorName = value;
      }
      this.LabelIdGenerator = null;
      this.UpdateResult();
    }

    private void UpdateLabelName()
    {
      this.UpdateLabelName(this.LabelId, this.LabelPrefix);
    }

    private void UpdateLabelName(string labelId, string labelPrefix)
    {
      if (SerialLabelPrefixIdParser.IsLabelIdSerial(labelId, labelPrefix))
      {
        this.LabelName = $"{(labelId.Length > 0 && labelId[0] != '@' ? "@" : string.Empty)}{labelId}";
      }
      else
      {
        this.LabelName = $"@{labelPrefix}:{labelId}";
      }
    }

    /// <summary>
    /// Parameter bag for the generator, with case-insensitive keys. It sends the replaced text,
    /// while the label line uses the unreplaced Text.
    /// </summary>
    private Dictionary<string, object> GetLabelGeneratorParameters()
    {
      return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
      {
        ["Text"] = this.CamelTextTransformationModel.GetReplacedtext(),
        ["LabelIdPattern"] = this.LabelIdPattern,
        ["WordsCount"] = this.CamelTextTransformationModel.WordsCount,
        ["LabelPrefix"] = this.LabelPrefix,
        ["CurrentIndex"] = this.MaxLabelIndex?.Invoke() ?? 0,
        ["LabelId"] = this.LabelId,
        ["LabelFileId"] = this.LabelFileId,
        ["IsLastLabelSerial"] = this.IsLastLabelSerial
      };
    }

    private void UpdateLabelLine()
    {
      this.UpdateLabelLine(this.LabelId, this.CamelTextTransformationModel.Text);
    }

    private void UpdateLabelLine(string labelId, string text)
    {
      this.LabelLine = labelId + "=" + text;
    }

    private void UpdateLabelId()
    {
      // If there is no generator, or the generator returns null, the camel-text result is used as
      // the id.
      this.LabelId = this.GetLabelIdGenerator()?.GenerateLabelId(this.GetLabelGeneratorParameters()) ?? this.CamelTextTransformationModel.Result;
    }

    private void OnDescriptionChanged(object sender, string oldValue, string newValue)
    {
      this.DescriptionChanged?.Invoke(this, oldValue, newValue);
    }

    /// <summary>
    /// The label file id also becomes the prefix, and a null value is stored as an empty prefix.
    /// </summary>
    private void OnLabelFileIdChanged(object sender, string oldValue, string newValue)
    {
      this.LabelFileIdChanged?.Invoke(this, oldValue, newValue);
      if (!string.IsNullOrEmpty(newValue))
      {
        this.LabelPrefix = newValue;
      }
      else
      {
        this.LabelPrefix = string.Empty;
      }
    }

    public AxLabel GetLabel()
    {
      return this.GetAxLabel(this.LabelLine);
    }

    /// <summary>
    /// Returns null for a line that is not a label string; otherwise the label carries the current
    /// description.
    /// </summary>
    private AxLabel GetAxLabel(string labelLine)
    {
      if (!AxLabel.IsLabelString(labelLine))
      {
        return null;
      }
      AxLabel axLabel = new AxLabel(labelLine);
      axLabel.Description = this.Description;
      return axLabel;
    }


    public Dictionary<string, AxLabel> GetAxLabels()
    {
      // Each loaded language maps to a label built from the shared LabelId and that language's
      // text. Languages whose line does not parse map to null.
      return this.labelTextLanguages.ToDictionary((n) => n.Key, (n) => this.GetAxLabel(this.LabelId + "=" + n.Value.Text), StringComparer.OrdinalIgnoreCase);
    }


    /// <summary>
    /// The pattern is only stored and the result recomputed when the value actually differs; a null
    /// current pattern always counts as different.
    /// </summary>
    private void SetLabelIdPattern(string value)
    {
      if (this.labelIdPattern != null && this.labelIdPattern.Equals(value, StringComparison.InvariantCulture))
      {
        return;
      }
      this.labelIdPattern = value;
      this.UpdateResult();
    }

    /// <summary>
    /// When an edited line parses to an id or text that differs from the current ones, only the
    /// name is rebuilt from the parsed id. LabelId and the camel text are left unchanged here.
    /// </summary>
    private void OnLabelLineChanged(object sender, string oldValue, string newValue)
    {
      this.LabelLineChanged?.Invoke(this, oldValue, newValue);
      AxLabel label = this.GetAxLabel(newValue);
      if (label != null)
      {
        if (!string.Equals(label.LabelId, this.LabelId)
         || !string.Equals(label.Text, this.CamelTextTransformationModel.Text))
        {
          this.UpdateLabelName(label.LabelId, this.LabelPrefix);
        }
      }
    }

    private void OnLabelNameChanged(object sender, string oldValue, string newValue)
    {
      this.LabelNameChanged?.Invoke(this, oldValue, newValue);
      string labelIdFromName = AxLabel.ParseLabelIdFromName(newValue);
      // An id from the name counts as unchanged whether or not LabelId carries a leading "@".
      if (!string.IsNullOrWhiteSpace(labelIdFromName) && !string.Equals(labelIdFromName, this.LabelId) && !string.Equals("@" + labelIdFromName, this.LabelId))
      {
        var axLabel = this.GetAxLabel(this.LabelLine);
        if (axLabel != null)
        {
          // The line gets the id from the name but keeps the text it already holds.
          this.UpdateLabelLine(labelIdFromName, axLabel.Text);
        }
      }
    }

    /// <summary>
    /// A new id, whether generated or set directly, refreshes the derived name and line.
    /// </summary>
    private void OnLabelIdChanged(object sender, string oldValue, string newValue)
    {
      this.LabelIdChanged?.Invoke(this, oldValue, newValue);
      this.UpdateLabelName();
      this.UpdateLabelLine();
    }

    public void SetLabelPrefixHistory(IEnumerable<string> history)
    {
      this.labelPrefix?.SetHistory(history);
    }
    public void SetLabelFileIdHistory(IEnumerable<string> history)
    {
      this.labelFileId?.SetHistory(history);
    }
    public void SetDescriptionHistory(IEnumerable<string> history)
    {
      this.description?.SetHistory(history);
    }

    /// <summary>
    /// Raises IsLastLabelSerialChanged only on a real change. The new value reaches the generator
    /// only at the next recalculation.
    /// </summary>
    private void SetIsLastLabelSerial(bool value)
    {
      if (this.isLastLabelSerial == value)
      {
        return;
      }
      this.isLastLabelSerial = value;
      this.OnIsLastLabelSerialChanged();
    }

    private void OnIsLastLabelSerialChanged()
    {
      this.IsLastLabelSerialChanged?.Invoke(this, this.IsLastLabelSerial);
    }

    /// <summary>
    /// A null list is ignored. Languages already registered, in any letter case, are skipped, so
    /// loading the same files twice adds each language once.
    /// </summary>
    public void LoadLabelFiles(List<LabelFile> labelFiles)
    {
      if (labelFiles == null)
      {
        return;
      }
      foreach (var labelFile in labelFiles)
      {
        String languageUpper = labelFile.Language.ToUpperInvariant();
        if (this.labelTextLanguages.ContainsKey(languageUpper))
        {
          continue;
        }
        // The parameter id is built from the language as given, while the dictionary key is its
        // upper-cased form.
        TextParameter textParameter = new TextParameter(TextParameterIds.TextLanguageId(labelFile.Language));
        this.labelTextLanguages[languageUpper] = textParameter;
        this.AddTextParameter(textParameter);
      }
    }

    /// <summary>
    /// Returns an empty string for a null or empty language, or for a language that has not been
    /// loaded.
    /// </summary>
    public string GetLanguageText(string language)
    {
      if (string.IsNullOrEmpty(language))
      {
        return string.Empty;
      }
      return DictionaryUtils.GetValueOrDefault(this.labelTextLanguages, language.ToUpperInvariant())?.TextValue ?? string.Empty;
    }

    /// <summary>
    /// Text for a language that LoadLabelFiles has not registered is dropped without error.
    /// </summary>
    public void SetLanguageText(string language, string text)
    {
      if (string.IsNullOrEmpty(language))
      {
        return;
      }
      String languageUpper = language.ToUpperInvariant();
      if (!this.labelTextLanguages.ContainsKey(languageUpper))
      {
        return;
      }
      this.labelTextLanguages[languageUpper].LoadText(text);
    }
  }
}
