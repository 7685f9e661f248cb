/*
 * Looks up player-facing strings by key in per-language tables and fills in their arguments. Get
 * maps the key to a position through KeyIndex, built once from Keys, then asks CurrentLanguage for
 * the game's selected language and Table for that language's array after remapping any alias. The
 * string at that position is used if the table exists and is long enough; otherwise the English
 * string at the same position is used. string.Format fills in arguments only when some are passed.
 * InvalidLanguages reports tables whose length does not match Keys.
 */
using System.Collections.Generic;

namespace SpawnTracker
{
    /// <summary>
    /// Player-facing text in the game's own UI languages. English stays the base: a
    /// language with no entry (or a missing key) falls back to English, so untranslated
    /// keys degrade gracefully.
    /// </summary>
    internal static class Texts
    {
        // Keep in step with the dictionaries below. Args use {0}, {1}, ... in order.
        private static readonly string[] Keys =
        {
            "alive", "alive_last_seen", "dead_no_respawn", "respawns_in",
            "ready", "ready_blocked", "wait_night", "wait_day", "player_base", "get_within",
            "needs_noise", "needs_progress", "disabled_progress",
            "counts", "full", "other_owner", "too_far", "next_in",
            "spawner", "list_title", "list_hint", "map_markers", "map_remembered",
            "notify_respawned", "notify_ready", "group_blocked",
            "state_on", "state_off",
        };

        /// <summary>
        /// Each language maps to an array read by position: entry i is the text for Keys[i], so
        /// inserting or reordering an entry shifts every later string onto the wrong key without
        /// any error. A table shorter than Keys falls back to English only for the missing tail
        /// positions. Placeholders must stay within the arguments callers pass, because
        /// string.Format throws FormatException for an index such as {4} when only four values are
        /// supplied; a translation may drop a placeholder, since extra arguments are ignored.
        /// </summary>
        private static readonly Dictionary<string, string[]> Languages =
            new Dictionary<string, string[]>
            {
                ["English"] = new[]
                {
                    "Alive", "Alive (last seen)", "Dead · does not respawn",
                    "Respawns in {0}", "Ready to spawn", "Ready · {0}",
                    "waiting for night", "waiting for day",
                    "blocked by a player base", "get within {0} m",
                    "needs noise nearby", "needs more world progress",
                    "disabled by world progress",
                    "{0}/{1} near, {2}/{3} total", "Full ({0})",
                    "Timer owned by another player ({0})",
                    "Inactive, too far ({0})", "Next in ~{0} ({1})", "Spawner: {0}",
                    "Nearby spawners", "{0} to hide",
                    "Spawner markers", "Include remembered (far)",
                    "{0} respawned", "{0} can respawn ({1} m away)",
                    "Blocked by group ({0}/{1} alive)",
                    "on", "off"
                },
                ["Spanish"] = new[]
                {
                    "Vivo", "Vivo (última vez)", "Muerto · no reaparece",
                    "Reaparece en {0}", "Listo para aparecer", "Listo · {0}",
                    "espera la noche", "espera el día",
                    "bloqueado por una base", "acércate a {0} m",
                    "necesita ruido cerca", "requiere más progreso",
                    "desactivado por el progreso",
                    "{0}/{1} cerca, {2}/{3} total", "Lleno ({0})",
                    "Temporizador en otro jugador ({0})",
                    "Inactivo, muy lejos ({0})", "Próximo en ~{0} ({1})", "Spawner: {0}",
                    "Spawners cercanos", "{0} para ocultar",
                    "Marcadores de spawners", "Incluir recordados (lejanos)",
                    "{0} reapareció", "{0} ya puede reaparecer (a {1} m)",
                    "Bloqueado por el grupo ({0}/{1} vivos)",
                    "activados", "desactivados"
                },
                ["German"] = new[]
                {
                    "Lebendig", "Lebendig (zuletzt gesehen)", "Tot · erscheint nicht erneut",
                    "Respawn in {0}", "Bereit zum Erscheinen", "Bereit · {0}",
                    "wartet auf die Nacht", "wartet auf den Tag",
                    "durch eine Spielerbasis blockiert", "näher als {0} m herangehen",
                    "braucht Lärm in der Nähe", "braucht mehr Weltfortschritt",
                    "durch Weltfortschritt deaktiviert",
                    "{0}/{1} nah, {2}/{3} gesamt", "Voll ({0})",
                    "Timer bei anderem Spieler ({0})",
                    "Inaktiv, zu weit weg ({0})", "Nächster in ~{0} ({1})", "Spawner: {0}",
                    "Spawner in der Nähe", "{0} zum Ausblenden",
                    "Spawner-Markierungen", "Gemerkte einbeziehen (fern)",
                    "{0} ist wieder erschienen", "{0} kann wieder erscheinen ({1} m entfernt)",
                    "Durch Gruppe blockiert ({0}/{1} lebendig)",
                    "an", "aus"
                },
                ["French"] = new[]
                {
                    "Vivant", "Vivant (vu en dernier)", "Mort · ne réapparaît pas",
                    "Réapparaît dans {0}", "Prêt à apparaître", "Prêt · {0}",
                    "attend la nuit", "attend le jour",
                    "bloqué par une base", "approchez-vous à {0} m",
                    "a besoin de bruit à proximité", "nécessite plus de progression",
                    "désactivé par la progression",
                    "{0}/{1} proches, {2}/{3} au total", "Plein ({0})",
                    "Minuteur chez un autre joueur ({0})",
                    "Inactif, trop loin ({0})", "Prochain dans ~{0} ({1})", "Spawner : {0}",
                    "Spawners à proximité", "{0} pour masquer",
                    "Marqueurs de spawners", "Inclure les mémorisés (lointains)",
                    "{0} est réapparu", "{0} peut réapparaître (à {1} m)",
                    "Bloqué par le groupe ({0}/{1} vivants)",
                    "activés", "désactivés"
                },
                ["Italian"] = new[]
                {
                    "Vivo", "Vivo (ultima volta)", "Morto · non riappare",
                    "Riappare tra {0}", "Pronto a comparire", "Pronto · {0}",
                    "attende la notte", "attende il giorno",
                    "bloccato da una base", "avvicinati a {0} m",
                    "serve rumore vicino", "serve più progresso",
                    "disattivato dal progresso",
                    "{0}/{1} vicini, {2}/{3} totali", "Pieno ({0})",
                    "Timer di un altro giocatore ({0})",
                    "Inattivo, troppo lontano ({0})", "Prossimo tra ~{0} ({1})", "Spawner: {0}",
                    "Spawner vicini", "{0} per nascondere",
                    "Indicatori spawner", "Includi memorizzati (lontani)",
                    "{0} è riapparso", "{0} può riapparire (a {1} m)",
                    "Bloccato dal gruppo ({0}/{1} vivi)",
                    "attivi", "disattivati"
                },
                ["Portuguese_Brazilian"] = new[]
                {
                    "Vivo", "Vivo (visto por último)", "Morto · não reaparece",
                    "Reaparece em {0}", "Pronto para surgir", "Pronto · {0}",
                    "esperando a noite", "esperando o dia",
                    "bloqueado por uma base", "chegue a {0} m",
                    "precisa de barulho perto", "precisa de mais progresso",
                    "desativado pelo progresso",
                    "{0}/{1} perto, {2}/{3} no total", "Cheio ({0})",
                    "Temporizador com outro jogador ({0})",
                    "Inativo, muito longe ({0})", "Próximo em ~{0} ({1})", "Spawner: {0}",
                    "Spawners próximos", "{0} para ocultar",
                    "Marcadores de spawners", "Incluir lembrados (distantes)",
                    "{0} reapareceu", "{0} já pode reaparecer (a {1} m)",
                    "Bloqueado pelo grupo ({0}/{1} vivos)",
                    "ativados", "desativados"
                },
                ["Russian"] = new[]
                {
                    "Жив", "Жив (при последнем осмотре)", "Мёртв · не возрождается",
                    "Возрождение через {0}", "Готов к появлению", "Готов · {0}",
                    "ждёт ночи", "ждёт дня",
                    "блокирован базой игрока", "подойдите ближе {0} м",
                    "нужен шум рядом", "нужен прогресс мира",
                    "отключён прогрессом мира",
                    "{0}/{1} рядом, {2}/{3} всего", "Заполнен ({0})",
                    "Таймер у другого игрока ({0})",
                    "Неактивен, слишком далеко ({0})", "Следующий через ~{0} ({1})", "Спавнер: {0}",
                    "Спавнеры рядом", "{0} — скрыть",
                    "Метки спавнеров", "Показывать запомненные (далёкие)",
                    "{0} возродился", "{0} может возродиться ({1} м)",
                    "Заблокирован группой ({0}/{1} живы)",
                    "вкл.", "выкл."
                },
                ["Ukrainian"] = new[]
                {
                    "Живий", "Живий (востаннє бачили)", "Мертвий · не відроджується",
                    "Відродження через {0}", "Готовий до появи", "Готовий · {0}",
                    "чекає ночі", "чекає дня",
                    "заблоковано базою гравця", "підійдіть ближче {0} м",
                    "потрібен шум поруч", "потрібен прогрес світу",
                    "вимкнено прогресом світу",
                    "{0}/{1} поруч, {2}/{3} усього", "Заповнено ({0})",
                    "Таймер в іншого гравця ({0})",
                    "Неактивний, надто далеко ({0})", "Наступний через ~{0} ({1})", "Спавнер: {0}",
                    "Спавнери поруч", "{0} — сховати",
                    "Мітки спавнерів", "Показувати запам'ятовані (далекі)",
                    "{0} відродився", "{0} може відродитися ({1} м)",
                    "Заблоковано групою ({0}/{1} живі)",
                    "увімк.", "вимк."
                },
                ["Polish"] = new[]
                {
                    "Żywy", "Żywy (ostatnio widziany)", "Martwy · nie odradza się",
                    "Odrodzenie za {0}", "Gotowy do pojawienia się", "Gotowy · {0}",
                    "czeka na noc", "czeka na dzień",
                    "zablokowany przez bazę gracza", "podejdź bliżej niż {0} m",
                    "potrzebny hałas w pobliżu", "wymaga postępu w świecie",
                    "wyłączony przez postęp świata",
                    "{0}/{1} blisko, {2}/{3} łącznie", "Pełny ({0})",
                    "Licznik u innego gracza ({0})",
                    "Nieaktywny, za daleko ({0})", "Następny za ~{0} ({1})", "Spawner: {0}",
                    "Pobliskie spawnery", "{0}, aby ukryć",
                    "Znaczniki spawnerów", "Uwzględnij zapamiętane (dalekie)",
                    "{0} odrodził się", "{0} może się odrodzić ({1} m)",
                    "Zablokowany przez grupę ({0}/{1} żywe)",
                    "wł.", "wył."
                },
                ["Turkish"] = new[]
                {
                    "Canlı", "Canlı (son görülen)", "Ölü · yeniden doğmaz",
                    "{0} sonra yeniden doğar", "Doğmaya hazır", "Hazır · {0}",
                    "geceyi bekliyor", "gündüzü bekliyor",
                    "oyuncu üssü engelliyor", "{0} m yakına gel",
                    "yakında gürültü gerekli", "daha fazla dünya ilerlemesi gerekli",
                    "dünya ilerlemesiyle devre dışı",
                    "{0}/{1} yakın, {2}/{3} toplam", "Dolu ({0})",
                    "Zamanlayıcı başka oyuncuda ({0})",
                    "Pasif, çok uzak ({0})", "Sonraki ~{0} ({1})", "Doğurucu: {0}",
                    "Yakındaki doğurucular", "Gizlemek için {0}",
                    "Doğurucu işaretleri", "Hatırlananları dahil et (uzak)",
                    "{0} yeniden doğdu", "{0} yeniden doğabilir ({1} m uzakta)",
                    "Grup tarafından engellendi ({0}/{1} canlı)",
                    "açık", "kapalı"
                },
                ["Chinese"] = new[]
                {
                    "存活", "存活（上次所见）", "已死亡 · 不会重生",
                    "{0} 后重生", "可以生成", "可以生成 · {0}",
                    "等待夜晚", "等待白天",
                    "被玩家基地阻挡", "靠近至 {0} 米内",
                    "需要附近有噪音", "需要更多世界进度",
                    "已因世界进度禁用",
                    "附近 {0}/{1}，总计 {2}/{3}", "已满（{0}）",
                    "计时器在其他玩家处（{0}）",
                    "未激活，距离太远（{0}）", "下一次约 {0}（{1}）", "刷怪点：{0}",
                    "附近的刷怪点", "按 {0} 隐藏",
                    "刷怪点标记", "包括已记住的（远处）",
                    "{0} 已重生", "{0} 可以重生（{1} 米外）",
                    "被组限制（{0}/{1} 存活）",
                    "开", "关"
                },
                ["Japanese"] = new[]
                {
                    "生存", "生存（最後に確認）", "死亡 · 再出現しない",
                    "{0} 後に再出現", "出現可能", "出現可能 · {0}",
                    "夜を待機中", "昼を待機中",
                    "プレイヤー拠点によりブロック", "{0} m 以内に近づく",
                    "近くで物音が必要", "ワールドの進行度が必要",
                    "ワールドの進行度により無効",
                    "近く {0}/{1}、合計 {2}/{3}", "満員（{0}）",
                    "タイマーは他のプレイヤー側（{0}）",
                    "非アクティブ、遠すぎる（{0}）", "次まで約 {0}（{1}）", "スポナー：{0}",
                    "近くのスポナー", "{0} で非表示",
                    "スポナーのマーカー", "記憶したものを含める（遠方）",
                    "{0} が再出現しました", "{0} が再出現可能（{1} m 先）",
                    "グループによりブロック（{0}/{1} 生存）",
                    "オン", "オフ"
                },
                ["Korean"] = new[]
                {
                    "생존", "생존 (마지막 확인)", "사망 · 재생성 안 됨",
                    "{0} 후 재생성", "생성 준비됨", "준비됨 · {0}",
                    "밤을 기다리는 중", "낮을 기다리는 중",
                    "플레이어 기지에 의해 차단됨", "{0}m 이내로 접근",
                    "근처에 소음 필요", "월드 진행도 필요",
                    "월드 진행도로 비활성화됨",
                    "근처 {0}/{1}, 전체 {2}/{3}", "가득 참 ({0})",
                    "다른 플레이어의 타이머 ({0})",
                    "비활성, 너무 멂 ({0})", "다음 생성까지 ~{0} ({1})", "스포너: {0}",
                    "근처 스포너", "{0} 키로 숨기기",
                    "스포너 마커", "기억된 스포너 포함 (먼 곳)",
                    "{0}이(가) 재생성됨", "{0} 재생성 가능 ({1}m 거리)",
                    "그룹에 의해 차단됨 ({0}/{1} 생존)",
                    "켜짐", "꺼짐"
                }
            };

        // Regional aliases.
        private static readonly Dictionary<string, string> Aliases =
            new Dictionary<string, string>
            {
                ["Portuguese_European"] = "Portuguese_Brazilian"
            };

        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below Keys. If
        /// it were placed above Keys, BuildIndex would read a null Keys and the type initializer
        /// would fail, making every later use of Texts throw.
        /// </summary>
        private static readonly Dictionary<string, int> KeyIndex =
            BuildIndex();

        /// <summary>
        /// Language names with the wrong entry count.
        /// </summary>
        public static IEnumerable<string> InvalidLanguages()
        {
            // The iterator body runs lazily, so tables are checked only when the result is
            // enumerated, and each enumeration repeats the check.
            foreach (KeyValuePair<string, string[]> pair in Languages)
            {
                // Only the entry count is compared. A table with the right length but entries in
                // the wrong order, or with mismatched placeholders, is not reported. A table one
                // entry short is reported, and Get would show English for its last key.
                if (pair.Value.Length != Keys.Length)
                {
                    // Yields the language name itself. Aliases entries are not checked, because
                    // they hold no table of their own and only redirect to one in Languages.
                    yield return pair.Key;
                }
            }
        }

        /// <summary>
        /// Returns the text for key in the current game language, formatted with args. A key absent
        /// from Keys throws KeyNotFoundException from the KeyIndex lookup rather than falling back
        /// to anything.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // The position comes from Keys alone, so the same index is used for whichever language
            // table is chosen and for the English fallback.
            int index = KeyIndex[key];
            // The language is read on every call, so a change of the selected language takes
            // effect on the next lookup, with no cached table to reset.
            string[] table = Table(CurrentLanguage());
            // Both guards fall back to English: table is null for an unknown or null language
            // name, and the length check covers a short table. For example, a table with one entry
            // fewer than Keys, asked for state_off (the last key), yields the English "off". The
            // English table itself is not guarded, so it must hold every key.
            string format = table != null && index < table.Length
                ? table[index]
                : Languages["English"][index];
            // With no args the format is returned verbatim and braces are not interpreted, so
            // Get("list_hint") returns "{0} to hide" with the placeholder intact. With args,
            // Get("counts", 1, 4, 3, 10) gives "1/4 near, 3/10 total" in English.
            return args.Length == 0 ? format : string.Format(format, args);
        }

        /// <summary>
        /// Uses English while Localization.instance is null. Otherwise the name the game reports is
        /// passed on to Table, and a name with no table there also ends up in English.
        /// </summary>
        public static string CurrentLanguage()
        {
            return Localization.instance == null
                ? "English"
                : Localization.instance.GetSelectedLanguage();
        }

        private static string[] Table(string language)
        {
            // A null name yields no table, which Get treats the same as an unknown language.
            if (language == null)
            {
                return null;
            }
            string canonical;
            // Aliases are resolved one step before the table lookup, so Portuguese_European reads
            // the Portuguese_Brazilian table. An alias that pointed at another alias would not be
            // followed further.
            if (Aliases.TryGetValue(language, out canonical))
            {
                language = canonical;
            }
            string[] table;
            // The dictionaries use the default comparer, so names must match exactly, including
            // case; any mismatch returns null and Get falls back to English.
            return Languages.TryGetValue(language, out table) ? table : null;
        }

        /// <summary>
        /// Maps each key to its array position so Get can find it with a single dictionary lookup
        /// instead of scanning Keys.
        /// </summary>
        private static Dictionary<string, int> BuildIndex()
        {
            Dictionary<string, int> index = new Dictionary<string, int>();
            for (int i = 0; i < Keys.Length; i++)
            {
                // Assignment through the indexer, not Add, means a key listed twice does not
                // throw. The later position overwrites the earlier one, so the earlier entry in
                // every table can no longer be reached.
                index[Keys[i]] = i;
            }
            return index;
        }
    }
}
