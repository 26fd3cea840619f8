using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// <para lang="en">
    /// Contains information about a Multi Channel I/V Sweep primitive test, including the measurement setup
    /// data, test data, name, etc.
    /// </para>
    /// <para lang="ja">
    /// マルチチャネルI/V掃引プリミティブテストに関する情報を保持します。
    /// この情報には、測定の設定データ、テストデータ、名前などが含まれます。
    /// </para>
    /// </summary>
    [Library.FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl = false)]
    [Guid("754C2821-AC2D-4B8C-BEA0-4B4D2051D694")]
    [XmlRoot("MultiChannelIvSweepTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class MultiChannelIvSweepTestSetup : PrimitiveTestSetup, ServiceInterface.IMultiChannelIvSweepTestSetup
    {
        private MultiChannelIvSweepScriptFunction.Binding function;
        private readonly MultiChannelIvSweepChannelDefinition channelDefinition;

        /// <summary>
        /// <para lang="en">Constructor.</para>
        /// <para lang="ja">コンストラクタです。</para>
        /// </summary>
        public MultiChannelIvSweepTestSetup() :
            base(new MultiChannelIvSweepTestSetupProfile())
        {
            // The channel definition is built against the bound function, so the function must be
            // created first.
            function = new MultiChannelIvSweepScriptFunction.Binding(new MultiChannelIvSweepScriptFunction(Instrumentation.Models.LormeTix.Primitives.Setup.GlobalContext));
            channelDefinition = new MultiChannelIvSweepChannelDefinition(Instrumentation.Models.LormeTix.Primitives.Setup.GlobalContext, function.Bound);
        }

        /// <summary>
        /// <para lang="en">Constructor.</para>
        /// <para lang="ja">コンストラクタです。</para>
        /// </summary>
        /// <param name="context">
        /// <para lang="en">The setup context.</para>
        /// <para lang="ja">セットアップコンテキスト。</para>
        /// </param>
        public MultiChannelIvSweepTestSetup(Instrumentation.Models.LormeTix.Primitives.ISetupContext context) :
            base(new MultiChannelIvSweepTestSetupProfile())
        {
            Throw.ForNull(context);
            // Unlike the parameterless constructor, this starts from CreateMinimum on the supplied
            // context rather than the global setup context.
            function = new MultiChannelIvSweepScriptFunction.Binding(MultiChannelIvSweepScriptFunction.CreateMinimum(context));
            channelDefinition = new MultiChannelIvSweepChannelDefinition(context, function.Bound);
        }

        /// <summary>
        /// <para lang="en">Copy constructor.</para>
        /// <para lang="ja">コピーコンストラクタです。</para>
        /// </summary>
        /// <param name="x">
        /// <para lang="en">The instance to copy.</para>
        /// <para lang="ja">コピーするインスタンスです。</para>
        /// </param>
        public MultiChannelIvSweepTestSetup(MultiChannelIvSweepTestSetup x) :
            base(x)
        {
            // The function is cloned and the cloned channel definition is rebound to that clone.
            // Without the Define call the copy would still point at the source instance's
            // function.
            function = new MultiChannelIvSweepScriptFunction.Binding((MultiChannelIvSweepScriptFunction)x.function.Bound.Clone());
            channelDefinition = (MultiChannelIvSweepChannelDefinition)x.channelDefinition.Clone();
            channelDefinition.Define(function.Bound);
        }

        [XmlIgnore]
        ServiceInterface.IMultiChannelIvSweepScriptFunction ServiceInterface.IMultiChannelIvSweepTestSetup.Function
        {
            get { return function.Bound; }
        }

        /// <summary>
        /// <para lang="en">The measurement function.</para>
        /// <para lang="ja">測定ファンクション。</para>
        /// </summary>
        [XmlIgnore]
        public MultiChannelIvSweepScriptFunction Function
        {
            get { return function.Bound; }
        }

        /// <summary>
        /// <para lang="en">The measurement function in a <see cref="MultiChannelIvSweepScriptFunction.Binding"/> object.</para>
        /// <para lang="ja"><see cref="MultiChannelIvSweepScriptFunction.Binding"/>オブジェクトに保持された測定ファンクション。</para>
        /// </summary>
        public MultiChannelIvSweepScriptFunction.Binding FunctionBinding
        {
            get { return function; }
            set
            {
                // A value that fails the bindability check is rejected before it replaces the
                // current function. Every use of the channel table rebinds it to the new
                // function first.
                Throw.ForNotBindable(value);
                function = value;
            }
        }

        [XmlIgnore]
        ServiceInterface.IMultiChannelIvSweepChannelDefinition ServiceInterface.IMultiChannelIvSweepTestSetup.ChannelDefinition
        {
            // Every read rebinds to the current function, so callers never see a definition tied
            // to a replaced function.
            get { return channelDefinition.Define(function.Bound); }
        }

        /// <summary>
        /// <para lang="en">The channel definition.</para>
        /// <para lang="ja">チャネル定義。</para>
        /// </summary>
        [XmlIgnore]
        public MultiChannelIvSweepChannelDefinition ChannelDefinition
        {
            get { return channelDefinition.Define(function.Bound); }
        }

        [XmlIgnore]
        ServiceInterface.IOptionalDataSymbolDefinition ServiceInterface.IMultiChannelIvSweepTestSetup.OptionalDataSymbolDefinition
        {
            get { return channelDefinition.OptDataSymDef; }
        }

        /// <summary>
        /// <para lang="en">
        /// The optional data symbols.
        /// </para>
        /// <para lang="ja">オプションデータシンボル。</para>
        /// </summary>
        public MultiChannelIvSweepOptionalDataSymbolDefinition OptDataSymDefIO
        {
            get { return channelDefinition.OptDataSymDef; }
            set { channelDefinition.OptDataSymDef = value; }
        }

        /// <summary>
        /// <para lang="en">
        /// The constraints for event processing.
        /// </para>
        /// <para lang="ja">
        /// イベント処理の制約事項。
        /// </para>
        /// </summary>
        public DataProcessDefinition DataProcessDefinitionIO
        {
            get { return dataProcessDefinition; }
            // The value is cloned so that later changes by the caller do not reach this setup.
            // Null is rejected.
            set { dataProcessDefinition = (DataProcessDefinition)Verify.NotNull(value).Clone(); }
        }

        /// <summary>
        /// <para lang="en">The output definition.</para>
        /// <para lang="ja">出力定義。</para>
        /// </summary>
        public OutputDefinition OutputIO
        {
            get { return output; }
            // Cloned on set for the same reason as DataProcessDefinitionIO; null is rejected.
            set { output = (OutputDefinition)Verify.NotNull(value).Clone(); }
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.BoundFunction"/> property.</para>
        /// <para lang="ja">
        /// <see cref="PrimitiveTestSetup.BoundFunction"/>プロパティをオーバーライドします。
        /// </para>
        /// </summary>
        protected override Instrumentation.Models.Spa.Functions.IMeasurementFunction BoundFunction
        {
            get { return function.Bound; }
        }

        /// <summary>
        /// <para lang="en">Creates a copy of this instance.</para>
        /// <para lang="ja">複製を作成します。</para>
        /// </summary>
        public override object Clone()
        {
            return new MultiChannelIvSweepTestSetup(this);
        }

        /// <summary>
        /// <para lang="en">Initializes the setup to its preset condition.</para>
        /// <para lang="ja">セットアップを、初期化された状態にします。</para>
        /// </summary>
        public override void Preset()
        {
            base.Preset();
            function.Bound.Preset(Instrumentation.Models.LormeTix.Primitives.Setup.GlobalContext);
        }

        /// <summary>
        /// <para lang="en">
        /// Defines channels for all sweep and constant channel units, and evaluates the function.
        /// </para>
        /// <para lang="ja">
        /// すべての掃引/定数チャネルユニットのチャネルを定義して、ファンクションを評価します。
        /// </para>
        /// </summary>
        /// <param name="context">
        /// <para lang="en">The context for the evaluation.</para>
        /// <para lang="ja">評価のためのコンテキスト。</para>
        /// </param>
        public override void Evaluate(IScriptContext context)
        {
            // Define(function) rebinds the channel definition to the function held right now,
            // because FunctionBinding can swap the function at any time. Channels must be assigned
            // before the function is evaluated, and the function before the output, which may
            // refer to the function's data.
            MultiChannelIvSweepScriptFunction function = this.function.Bound;
            channelDefinition.Define(function).AssignChannels(context);
            function.Evaluate(context);
            output.Evaluate(context);
        }

        /// <summary>
        /// <para lang="en">Imports data from the test setup package.</para>
        /// <para lang="ja">テストセットアップパッケージからデータを読み込みます。</para>
        /// </summary>
        /// <param name="package">
        /// <para lang="en">The test setup package to import data from.</para>
        /// <para lang="ja">データを読み込むテストセットアップパッケージです。</para>
        /// </param>
        public override void Import(Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull(package);
            try
            {
                Transport.IParameterPack parameterPack = package.CreateTestParameterPack();

                // Reads the current binding once so that every step below works on the same
                // function instance.
                MultiChannelIvSweepScriptFunction function = this.function.Bound;
                // The channel definition is unpacked first so that the channel units exist before
                // the function's port and monitor parameters are read and translated against them.
                channelDefinition.Define(function).Unpack(parameterPack);

                // The bypass lives only while the function is unpacked. It is disposed before
                // SyncPortScripts runs, so port scripts are synced against the final channel
                // state.
                using (MultiChannelIvSweepChannelUnitBypass bypass = new MultiChannelIvSweepChannelUnitBypass(channelDefinition))
                {
                    Transport.TranslationSet translations = new Transport.TranslationSet();
                    // Port and monitor unit names in the package are passed through the bypass
                    // translation, so both keys resolve to the units of this channel definition.
                    translations.Add("Measurement.Port.Unit", bypass.Translation);
                    translations.Add("Measurement.Monitor.Unit", bypass.Translation);

                    // Channels are assigned before function.Unpack so that unit references read
                    // from the package can be bound to assigned channels.
                    channelDefinition.AssignChannels();
                    function.Unpack(parameterPack, translations);
                }

                // Runs after the function has been unpacked, so the port scripts reflect the
                // imported function.
                channelDefinition.SyncPortScripts();
                dataProcessDefinition.Unpack(parameterPack);
                output.Unpack(parameterPack);
                autoAnalysis.Bound.Unpack(parameterPack, "AutoAnalysis");
            }
            catch (Nls.NlsException e)
            {
                throw new Transport.ServiceInterface.PackageImportFailureException(package.Name, e);
            }
            catch (SystemException e)
            {
                throw new Transport.ServiceInterface.PackageImportFailureException(package.Name, e);
            }
        }

        /// <summary>
        /// <para lang="en">Exports data to the test setup package.</para>
        /// <para lang="ja">テストセットアップパッケージにデータを書き出します。</para>
        /// </summary>
        /// <param name="package">
        /// <para lang="en">The test setup package to export data.</para>
        /// <para lang="ja">データを書き出すテストセットアップパッケージです。</para>
        /// </param>
        public override void Export(out Transport.PrimitiveTestSetup package)
        {
            package = new Transport.PrimitiveTestSetup("Multi Channel I/V Sweep");
            Transport.IParameterPack parameterPack = package.CreateTestParameterPack();

            MultiChannelIvSweepScriptFunction function = this.function.Bound;
            // Channels are assigned before anything is packed, so the package records current
            // channel assignments.
            channelDefinition.Define(function).AssignChannels();
            channelDefinition.Pack(parameterPack);
            function.Pack(parameterPack);
            dataProcessDefinition.Pack(parameterPack);
            output.Pack(parameterPack);
            autoAnalysis.Bound.Pack(parameterPack, "AutoAnalysis");
        }

        /// <summary>
        /// <para lang="en">Creates a table of measurement resource labels.</para>
        /// <para lang="ja">測定リソースラベル情報のテーブルを作成します。</para>
        /// </summary>
        public override Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable CreateResourceLabels()
        {
            Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable table =
                new Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable();

            // Each channel adds its own labels to the shared table. With no channels, an empty
            // table is returned.
            channelDefinition.Define(function.Bound);
            for (int i = 0; i < channelDefinition.Count; i++)
            {
                channelDefinition[i].PoolResourceLabel(table);
            }

            return table;
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.OnSave"/> method.</para>
        /// <para lang="ja"><see cref="PrimitiveTestSetup.OnSave"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override void OnSave()
        {
            base.OnSave();
            // A channel definition that cannot yet be assigned must not stop the save, so
            // ChannelDefinitionException is swallowed and the setup is saved as it stands.
            try
            {
                channelDefinition.Define(function.Bound).AssignChannels();
            }
            catch (ServiceInterface.ChannelDefinitionException)
            {
            }
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.AssignChannels"/> method.</para>
        /// <para lang="ja"><see cref="PrimitiveTestSetup.AssignChannels"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override void AssignChannels()
        {
            channelDefinition.Define(function.Bound).AssignChannels();
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.CreateTestDataStream"/> method.</para>
        /// <para lang="ja"><see cref="PrimitiveTestSetup.CreateTestDataStream"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override TestDataStream CreateTestDataStream()
        {
            MultiChannelIvSweepScriptFunction function = this.function.Bound;
            // The stream is cut into records of one primary sweep each, using the primary sample
            // count.
            return new TestDataStream(function.GetData(), function.Sweep.Primary.SampleCount);
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.AddChannelDataToInternalContext"/> method.</para>
        /// <para lang="ja"><see cref="PrimitiveTestSetup.AddChannelDataToInternalContext"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask)
        {
            MultiChannelIvSweepScriptFunction function = this.function.Bound;

            // DataSamples is laid out sweep by sweep: row k = i * sampleCount + j for secondary
            // step i and primary point j. If the secondary sweep is disabled, there is a single
            // sweep.
            int sampleCount = function.Sweep.Primary.SampleCount;
            int sweepCount = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.Count : 1;

            StringCollection primaryVarNames = new StringCollection();
            for (int i = 0; i < function.Sweep.Primary.Sequence.Count; i++)
            {
                primaryVarNames.Add(function.Sweep.Primary.Sequence[i].Sweep.DatumName);
            }
            // When the secondary sweep is disabled the name is empty, so only a datum with an
            // empty name could take the VAR2 branch.
            string secondaryVarName = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.DatumName : string.Empty;

            for (int channelIndex = 0; channelIndex < chunk.Data.Count; channelIndex++)
            {
                DatumDescriptor d = chunk.Data[channelIndex];
                // Datums listed in the mask are skipped, so no script constant or named vector is
                // created for them.
                if (mask.IndexOf(d) < 0)
                {
                    // A primary sweep value repeats identically in every secondary step, so only
                    // the first sweep is kept, as a single vector of sampleCount points. For
                    // example, with sampleCount 3, rows 0 to 2 are used.
                    if (primaryVarNames.Contains(d.Name))
                    {
                        IQualifiedDouble[][] scriptValue = new IQualifiedDouble[1][];
                        IQualifiedDouble[] scriptSweep = scriptValue[0] = new IQualifiedDouble[sampleCount];
                        int n = chunk.DataSamples.Length;
                        for (int i = 0; i < scriptSweep.Length; i++)
                        {
                            // Rows missing from a short chunk are filled with the invalid NaN
                            // value, so the vector length is always sampleCount.
                            scriptSweep[i] = i < n ? chunk.DataSamples[i][channelIndex] : nan;
                        }
                        Scripting.VectorDataType scriptData = new Scripting.VectorDataType(new QualifiedDoubleVectorCollection(scriptValue), false, true);
                        internalContext.Add(new Scripting.Constant(d.Name, scriptData));
                        AddNamedVector(d, scriptData);
                    }
                    else if (d.Name == secondaryVarName)
                    {
                        IQualifiedDouble[][] scriptValue = new IQualifiedDouble[sweepCount][];
                        int n = chunk.DataSamples.Length;
                        for (int i = 0; i < scriptValue.Length; i++)
                        {
                            int j = i * sampleCount;
                            scriptValue[i] = new IQualifiedDouble[] { j < n ? chunk.DataSamples[j][channelIndex] : nan };
                        }
                        // The flags differ from the primary branch, marking this as one point per
                        // sweep rather than one sweep of points.
                        Scripting.VectorDataType scriptData = new Scripting.VectorDataType(new QualifiedDoubleVectorCollection(scriptValue), true, false);
                        internalContext.Add(new Scripting.Constant(d.Name, scriptData));
                        AddNamedVector(d, scriptData);
                    }
                    else
                    {
                        // Every other datum becomes sweepCount vectors of sampleCount points each.
                        // For example, with sampleCount 3 and sweepCount 2, rows 0 to 5 are used,
                        // and missing rows are padded with NaN.
                        IQualifiedDouble[][] scriptValue = new IQualifiedDouble[sweepCount][];
                        int n = chunk.DataSamples.Length;
                        for (int i = 0; i < scriptValue.Length; i++)
                        {
                            IQualifiedDouble[] scriptSweep = scriptValue[i] = new IQualifiedDouble[sampleCount];
                            for (int j = 0; j < scriptSweep.Length; j++)
                            {
                                int k = i * sampleCount + j;
                                scriptSweep[j] = k < n ? chunk.DataSamples[k][channelIndex] : nan;
                            }
                        }
                        Scripting.VectorDataType scriptData = new Scripting.VectorDataType(new QualifiedDoubleVectorCollection(scriptValue));
                        internalContext.Add(new Scripting.Constant(d.Name, scriptData));
                        AddNamedVector(d, scriptData);
                    }
                }
            }
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="PrimitiveTestSetup.Summarize"/> method.</para>
        /// <para lang="ja"><see cref="PrimitiveTestSetup.Summarize"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override IList<string> Summarize()
        {
            return MultiChannelIvSweepTestSetupSummary.Summarize(function.Bound);
        }

        /// <summary>
        /// <para lang="en">Get setup information (variable information).</para>
        /// <para lang="ja">Setup情報（変数情報）を取得します。</para>
        /// </summary>
        /// <param name="info">
        /// <para lang="en">setup Information Data</para>
        /// <para lang="ja">setup情報データ</para>
        /// </param>
        public override void GetSetupInfo(ref SetupInfo info)
        {
            // Var2 values are rebuilt from start and step rather than read from measured data.
            var sweep = this.Function.Sweep.Secondary.Sweep;
            if (sweep.Enabled)
            {
                info.Var2Name = sweep.DatumName;
                // Values are accumulated by repeated addition. For example, start 0, step 0.5 and
                // 3 steps give 0, 0.5 and 1.0.
                var var2Values = new Double[(int)sweep.StepCount.Value];
                var2Values[0] = sweep.Start.Value;
                for (var i = 1; i < var2Values.Length; i++)
                {
                    var2Values[i] = var2Values[i - 1] + sweep.StepWidth.Value;
                }
                info.Var2Values = var2Values;
            }
            else
            {
                // Null tells the consumer that there is no secondary sweep; Var2Name is left
                // untouched.
                info.Var2Values = null;
            }
        }

        /// <summary>
        /// A shared NaN, qualified as invalid, that pads vectors where the chunk holds fewer rows
        /// than the sweep shape needs.
        /// </summary>
        private static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble(Double.NaN, new InvalidValidityQualifier());
    }

    /// <summary>
    /// <para lang="en">Class for the plug-in provider of the Multi Channel I/V Sweep test.</para>
    /// <para lang="ja">マルチチャネルI/V掃引テストのプラグインプロバイダ用クラスです。</para>
    /// </summary>
    [Library.FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl = false)]
    [Guid("43BF44E0-01C1-49AD-A003-78504FBF020B")]
    [XmlRoot("MultiChannelIvSweepTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class MultiChannelIvSweepTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
    {
        /// <summary>
        /// <para lang="en">Constructor.</para>
        /// <para lang="ja">コンストラクタです。</para>
        /// </summary>
        public MultiChannelIvSweepTestSetupPluginProvider()
        {
        }

        /// <summary>
        /// <para lang="en">Copy constructor.</para>
        /// <para lang="ja">コピーコンストラクタです。</para>
        /// </summary>
        /// <param name="x">
        /// <para lang="en">The instance to copy.</para>
        /// <para lang="ja">コピーするインスタンスです。</para>
        /// </param>
        protected MultiChannelIvSweepTestSetupPluginProvider(MultiChannelIvSweepTestSetupPluginProvider x) :
            base(x)
        {
        }

        /// <summary>
        /// <para lang="en">Creates a copy of this instance.</para>
        /// <para lang="ja">複製を作成します。</para>
        /// </summary>
        public override object Clone()
        {
            return new MultiChannelIvSweepTestSetupPluginProvider(this);
        }

        /// <summary>
        /// <para lang="en">Creates an empty plug-in.</para>
        /// <para lang="ja">空のプラグインを作成します。</para>
        /// </summary>
        /// <returns>
        /// <para lang="en">A newly created test setup plug-in.</para>
        /// <para lang="ja">新規作成したテスト設定プラグイン。</para>
        /// </returns>
        public override Methods.ServiceInterface.ITestSetupPlugin CreateTestSetupPlugin()
        {
            return new TestSetupPlugin(new MultiChannelIvSweepTestSetup(Instrumentation.Models.LormeTix.Primitives.Setup.GlobalContext));
        }

        /// <summary>
        /// <para lang="en">Determines whether a plug-in can be created by the plug-in provider.</para>
        /// <para lang="ja">プラグインがプラグインプロバイダにより作成可能かどうか判定します。</para>
        /// </summary>
        /// <param name="plugin">
        /// <para lang="en">The test setup plug-in instance to test.</para>
        /// <para lang="ja">評価するテスト設定プラグインインスタンスです。</para>
        /// </param>
        /// <returns>
        /// <para lang="en">True if the plug-in can be created.</para>
        /// <para lang="ja">プラグインが作成可能である場合はTrueです。</para>
        /// </returns>
        public override bool CanCreate(Methods.ServiceInterface.ITestSetupPlugin plugin)
        {
            // A null plug-in, or one holding another setup type, gives false.
            return (plugin != null && plugin.TestSetup is MultiChannelIvSweepTestSetup);
        }

        /// <summary>
        /// <para lang="en">Obtains the test profile of the test setup.</para>
        /// <para lang="ja">テスト設定のテストプロファイルを取得します。</para>
        /// </summary>
        protected override TestProfile GetTestProfile()
        {
            return testProfile;
        }

        /// <summary>
        /// A single profile instance is shared by every provider instance.
        /// </summary>
        private static readonly MultiChannelIvSweepTestProfile testProfile = new MultiChannelIvSweepTestProfile();
    }

    /// <summary>
    /// <para lang="en">Contains information about the Multi Channel I/V Sweep test setup.</para>
    /// <para lang="ja">マルチチャネルI/V掃引テスト設定に関する情報を保持します。</para>
    /// </summary>
    [Library.FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl = false)]
    [Guid("AAA3A203-4EFE-4E26-BE77-BCBA81B20B89")]
    [XmlRoot("MultiChannelIvSweepTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class MultiChannelIvSweepTestSetupProfile : PrimitiveTestSetupProfile
    {
        /// <summary>
        /// <para lang="en">Constructor.</para>
        /// <para lang="ja">コンストラクタです。</para>
        /// </summary>
        public MultiChannelIvSweepTestSetupProfile() :
            base(new MultiChannelIvSweepTestProfile())
        {
        }

        /// <summary>
        /// <para lang="en">Copy constructor.</para>
        /// <para lang="ja">コピーコンストラクタです。</para>
        /// </summary>
        /// <param name="x">
        /// <para lang="en">The instance to copy.</para>
        /// <para lang="ja">コピーするインスタンスです。</para>
        /// </param>
        protected MultiChannelIvSweepTestSetupProfile(MultiChannelIvSweepTestSetupProfile x) :
            base(x)
        {
        }

        /// <summary>
        /// <para lang="en">Creates a copy of this instance.</para>
        /// <para lang="ja">複製を作成します。</para>
        /// </summary>
        public override object Clone()
        {
            return new MultiChannelIvSweepTestSetupProfile(this);
        }
    }

    /// <summary>
    /// <para lang="en">Summarizes a Multi Channel I/V Sweep measurement setup.</para>
    /// <para lang="ja">マルチチャネルI/V掃引測定設定の概略を生成します。</para>
    /// </summary>
    public class MultiChannelIvSweepTestSetupSummary : PrimitiveTestSetupSummary
    {
        /// <summary>
        /// <para lang="en">Creates a text summary of the measurement setup.</para>
        /// <para lang="ja">測定設定のテキストの概略を生成します。</para>
        /// </summary>
        /// <param name="function">
        /// <para lang="en">The measurement function.</para>
        /// <para lang="ja">測定ファンクションです。</para>
        /// </param>
        public static IList<string> Summarize(Instrumentation.Models.LormeTix.Functions.MultiChannelIvSweepSetupFunctionBase function)
        {
            if (function == null)
            {
                throw new ArgumentNullException();
            }

            IList<string> summaries = new List<string>();
            // Lines are emitted in a fixed order: all VAR1 lines, then at most one VAR2 line, then
            // the constants.
            Summarize(summaries, function.Sweep.Primary);
            Summarize(summaries, function.Sweep.Secondary);
            Summarize(summaries, function.Bias.Sequence);

            return summaries;
        }

        private static void Summarize(IList<string> summaries, Instrumentation.Models.LormeTix.Primitives.PrimaryMultiChannelIvSweepSetup primary)
        {
            Instrumentation.Models.LormeTix.Primitives.SmuIvSweepRangeSetupSequence sequence = primary.Sequence;
            // One VAR1 line is written per primary channel, in sequence order.
            for (int iChannel = 0; iChannel < sequence.Count; iChannel++)
            {
                Instrumentation.Models.LormeTix.Primitives.SmuIvSweepRangeSetup channelSetup = sequence[iChannel];
                Instrumentation.Models.LormeTix.Primitives.SmuSweepRangeSetup setup = channelSetup.Sweep;
                // A voltage source implies a current compliance, and a current source implies a
                // voltage compliance.
                PhysicalUnit sourceUnit = (channelSetup.Effective == Instrumentation.Models.LormeTix.Primitives.SmuIvSweepRangeSetup.SetupSwitch.V)
                    ? PhysicalUnit.Voltage : PhysicalUnit.Current;
                PhysicalUnit complianceUnit = (channelSetup.Effective == Instrumentation.Models.LormeTix.Primitives.SmuIvSweepRangeSetup.SetupSwitch.V)
                    ? PhysicalUnit.Current : PhysicalUnit.Voltage;
                string[] summary = new string[]
                {
                    string.Format("Unit={0}", setup.SmuDscr.Name),
                    string.Format("Name={0}", setup.DatumName),
                    string.Format("Start={0}{1}", UnitPrefixConverter.ConvertToString(setup.Start), sourceUnit),
                    string.Format("Stop={0}{1}", UnitPrefixConverter.ConvertToString(setup.Stop), sourceUnit),
                    string.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(setup.Compliance), complianceUnit),
                    string.Format("Pwr Comp={0}", setup.PowerCompliance)
                };
                summaries.Add("[VAR1] " + string.Join(", ", summary));
            }
        }

        private static void Summarize(IList<string> summaries, Instrumentation.Models.LormeTix.Primitives.SecondaryIvSweepSetup secondary)
        {
            // A disabled secondary sweep adds no line.
            if (!secondary.Sweep.Enabled)
            {
                return;
            }

            PhysicalUnit sourceUnit = (secondary.Effective == Instrumentation.Models.LormeTix.Primitives.SecondaryIvSweepSetup.SetupSwitch.V)
                ? PhysicalUnit.Voltage : PhysicalUnit.Current;
            PhysicalUnit complianceUnit = (secondary.Effective == Instrumentation.Models.LormeTix.Primitives.SecondaryIvSweepSetup.SetupSwitch.V)
                ? PhysicalUnit.Current : PhysicalUnit.Voltage;
            Instrumentation.Models.LormeTix.Primitives.SmuSecondarySweepSetup setup = secondary.Sweep;
            string[] summary = new string[]
            {
                string.Format("Unit={0}", setup.SmuDscr.Name),
                string.Format("Name={0}", setup.DatumName),
                string.Format("Start={0}{1}", UnitPrefixConverter.ConvertToString(setup.Start), sourceUnit),
                string.Format("Stop={0}{1}", UnitPrefixConverter.ConvertToString(setup.Stop), sourceUnit),
                string.Format("Step={0}{1}", UnitPrefixConverter.ConvertToString(setup.StepWidth), sourceUnit),
                string.Format("No. of Steps={0}", setup.StepCount.Value),
                string.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(setup.Compliance), complianceUnit),
                string.Format("Pwr Comp={0}", setup.PowerCompliance)
            };
            summaries.Add("[VAR2] " + string.Join(", ", summary));
        }

        private static void Summarize(IList<string> summaries, Instrumentation.Models.LormeTix.Primitives.BiasSetupSequence biases)
        {
            for (int iBias = 0; iBias < biases.Count; iBias++)
            {
                var bias = biases[iBias] as SmuIvBiasScript;
                // Entries that are not SmuIvBiasScript, or that are dependent, are left out of the
                // constants summary.
                if (bias != null && !bias.Dependent)
                {
                    PhysicalUnit sourceUnit = (bias.Effective == Instrumentation.Models.LormeTix.Primitives.SmuIvBiasSetup.SetupSwitch.V)
                        ? PhysicalUnit.Voltage : PhysicalUnit.Current;
                    PhysicalUnit complianceUnit = (bias.Effective == Instrumentation.Models.LormeTix.Primitives.SmuIvBiasSetup.SetupSwitch.V)
                        ? PhysicalUnit.Current : PhysicalUnit.Voltage;
                    Instrumentation.Models.LormeTix.Primitives.SmuBiasSetup setup = bias.Bias;
                    string[] summary = new string[]
                    {
                        string.Format("Unit={0}", setup.SmuDscr.Name),
                        string.Format("Name={0}", setup.DatumName),
                        string.Format("Source Mode={0}", setup.SourceMode.Name),
                        string.Format("Source={0}{1}", UnitPrefixConverter.ConvertToString(setup.Source), sourceUnit),
                        string.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(setup.Compliance), complianceUnit)
                    };
                    summaries.Add("[CONSTANTS] " + string.Join(", ", summary));
                }
            }
        }
    }

    /// <summary>
    /// <para lang="en">Contains information about the Multi Channel Port Setup script.</para>
    /// <para lang="ja">マルチチャネルポートセットアップスクリプトに関する情報を保持します。</para>
    /// </summary>
    [XmlRoot("MultiChannelPortScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class MultiChannelPortScript :
        Instrumentation.Models.LormeTix.Primitives.MultiChannelPortSetup,
        ServiceInterface.IMultiChannelPortScript
    {
        /// <summary>
        /// <para lang="en">Constructor.</para>
        /// <para lang="ja">コンストラクタです。</para>
        /// </summary>
        public MultiChannelPortScript() :
            base(new Instrumentation.Models.LormeTix.Primitives.NullSetupContext(), new PortScriptSequence())
        {
        }

        /// <summary>
        /// <para lang="en">Copy constructor.</para>
        /// <para lang="ja">コピーコンストラクタです。</para>
        /// </summary>
        /// <param name="x">
        /// <para lang="en">The instance to copy.</para>
        /// <para lang="ja">コピーするインスタンスです。</para>
        /// </param>
        protected MultiChannelPortScript(MultiChannelPortScript x) :
            base(x)
        {
        }

        /// <summary>
        /// <para lang="en">
        /// The script content.
        /// If you set null to this object, the port scripts will be erased.
        /// </para>
        /// <para lang="ja">
        /// スクリプトの内容。
        /// このオブジェクトにnullを指定した場合、ポートスクリプトは削除されます。
        /// </para>
        /// </summary>
        [XmlIgnore]
        public override Instrumentation.Models.LormeTix.Primitives.ChannelUnitPortSetup[] SetupSequenceIO
        {
            // The base property is hidden from XML. Serialization goes through ScriptSequenceIO,
            // so items are written as SmuPortScript elements. The getter always returns null and
            // the setter ignores its value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// <para lang="en">
        /// The script content.
        /// If you set null to this object, the port scripts will be erased.
        /// </para>
        /// <para lang="ja">
        /// スクリプトの内容。
        /// このオブジェクトにnullを指定した場合、ポートスクリプトは削除されます。
        /// </para>
        /// </summary>
        [XmlArrayItem(typeof(SmuPortScript))]
        public virtual Instrumentation.Models.LormeTix.Primitives.ChannelUnitPortSetup[] ScriptSequenceIO
        {
            get { return base.SetupSequenceIO; }
            set { base.SetupSequenceIO = value; }
        }

        [XmlIgnore]
        ServiceInterface.IPortScriptSequence ServiceInterface.IMultiChannelPortScript.Sequence
        {
            get { return Sequence; }
        }

        /// <summary>
        /// <para lang="en">The script sequence.</para>
        /// <para lang="ja">スクリプトのシーケンス。</para>
        /// </summary>
        [XmlIgnore]
        public new PortScriptSequence Sequence
        {
            // The cast holds because the constructor and CreateSequence always supply a
            // PortScriptSequence.
            get { return (PortScriptSequence)base.Sequence; }
        }

        /// <summary>
        /// <para lang="en">Creates a copy of this instance.</para>
        /// <para lang="ja">複製を作成します。</para>
        /// </summary>
        public override object Clone()
        {
            return new MultiChannelPortScript(this);
        }

        /// <summary>
        /// <para lang="en">Evaluates the script.</para>
        /// <para lang="ja">スクリプトを評価します。</para>
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            for (int i = 0; i < Sequence.Count; i++)
            {
                // Items that are not scripts are skipped and are not evaluated.
                var script = Sequence[i] as IScript;
                if (script != null)
                {
                    script.Evaluate(context);
                }
            }
        }

        /// <summary>
        /// <para lang="en">Packs data to a primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパックへデータをパックします。</para>
        /// </summary>
        /// <param name="package">
        /// <para lang="en">A primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパック。</para>
        /// </param>
        public void Pack(Transport.IParameterPack package)
        {
            for (int i = 0; i < Sequence.Count; i++)
            {
                var packable = Sequence[i] as IPackableItem;
                if (packable != null)
                {
                    // The item's position in the sequence is used as its pack index, so gaps left
                    // by non-packable items keep their positions.
                    packable.Pack(package, i);
                }
            }
        }

        /// <summary>
        /// <para lang="en">Unpacks data from a primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパックからデータを展開します。</para>
        /// </summary>
        /// <param name="package">
        /// <para lang="en">A primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパック。</para>
        /// </param>
        public void Unpack(Transport.IParameterPack package)
        {
            Unpack(package, new Transport.TranslationSet());
        }

        /// <summary>
        /// <para lang="en">Unpacks data from a primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパックからデータを展開します。</para>
        /// </summary>
        /// <param name="package">
        /// <para lang="en">A primitive test parameter pack.</para>
        /// <para lang="ja">プリミティブテストパラメータパック。</para>
        /// </param>
        /// <param name="translations">
        /// <para lang="en">Grammatical translations to apply to the data.</para>
        /// <para lang="ja">適用する文法的翻訳。</para>
        /// </param>
        public void Unpack(Transport.IParameterPack package, Transport.TranslationSet translations)
        {
            int[] indices = package.Parameters.IndicesOf("Measurement.Port.Unit");
            // j advances only for packable items, pairing the n-th packable item with the n-th
            // "Measurement.Port.Unit" parameter. The loop stops when either the items or the
            // parameters run out, and any extra items keep their current values.
            for (int i = 0, j = 0; i < Sequence.Count && j < indices.Length; i++)
            {
                var packable = Sequence[i] as IPackableItem;
                if (packable != null)
                {
                    Transport.Parameter unit = package.Parameters[indices[j++]];
                    var tpackable = packable as ITranslatablePackableItem;
                    if (tpackable == null)
                    {
                        // The parameter's own index is passed on, not the loop position, so
                        // packages with gaps in their indices still unpack.
                        packable.Unpack(package, unit.Index);
                    }
                    else
                    {
                        tpackable.Unpack(package, unit.Index, translations);
                    }
                }
            }
        }

        /// <summary>
        /// <para lang="en">Overrides the <see cref="MultiChannelPortSetup.CreateSequence"/> method.</para>
        /// <para lang="ja"><see cref="MultiChannelPortSetup.CreateSequence"/>メソッドをオーバーライドします。</para>
        /// </summary>
        protected override Instrumentation.Models.LormeTix.Primitives.PortSetupSequence CreateSequence(Instrumentation.Models.LormeTix.Primitives.ChannelUnitPortSetup[] setups)
        {
            // Keeps the sequence type as PortScriptSequence so the cast in Sequence stays valid.
            return new PortScriptSequence(setups);
        }
    }
}
