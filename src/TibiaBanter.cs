/*
 * Serves a fixed list of Portuguese joke messages one at a time, so that each message appears once
 * per cycle in a random order, and saves progress to disk so the order survives process restarts.
 * The constructor first tries to reload a saved deck, cursor and last-shown index from a small
 * text file, and shuffles a new cycle if that fails. Next advances the cursor under a lock,
 * reshuffles when a cycle is used up, and writes the state back after every message. The deck
 * holds positions in the Messages array rather than the texts, so the saved file is only
 * meaningful against the same array in the same order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RaltaTia {
// Shuffled bag over the Portuguese Tibia-player messages, persisted across process
// restarts. Each message lands exactly once per cycle, random order, and a new cycle
// never opens with the last message of the previous one.
internal sealed class TibiaBanter
{
    /// <summary>
    /// Private lock object for Next, so that advancing the cursor, reshuffling and writing the file
    /// happen as one step when several threads ask for messages at once.
    /// </summary>
    private readonly object _gate = new object();
    /// <summary>
    /// Cryptographic generator used only by SecureRandom when shuffling. It lives for the whole
    /// object and is shared by every reshuffle.
    /// </summary>
    private readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();
    /// <summary>
    /// Full path of the saved state, fixed once in the constructor. Persist writes a sibling file
    /// with a ".new" suffix before copying it over this one.
    /// </summary>
    private readonly string _stateFile;
    /// <summary>
    /// Permutation of 0..Messages.Length-1 for the current cycle. Each entry is a position in
    /// Messages, and every position occurs exactly once.
    /// </summary>
    private int[] _deck;
    /// <summary>
    /// Index of the next deck slot to serve, from 0 to Messages.Length. A value equal to
    /// Messages.Length means the cycle is used up, and the next call to Next reshuffles.
    /// </summary>
    private int _cursor;
    /// <summary>
    /// Messages index of the most recently served message, or -1 when nothing has been served.
    /// ShuffleNewCycle reads it so that a new cycle never opens with the same message that closed
    /// the last one.
    /// </summary>
    private int _previous = -1;

    /// <summary>
    /// Number of distinct messages, which is also the number of Next calls in one full cycle before
    /// any message can repeat.
    /// </summary>
    public static int Count
    {
        get { return Messages.Length; }
    }

    /// <summary>
    /// A restored state is used as is. The first message then continues the saved cycle instead of
    /// starting a new one, so restarting the launcher does not bring back messages already shown in
    /// that cycle.
    /// </summary>
    public TibiaBanter(string installDirectory)
    {
        // The state file sits in a subfolder of the install directory. Persist creates that folder
        // on demand, so it does not need to exist yet when this path is built.
        _stateFile = Path.Combine(installDirectory, ".quavolio-update", "tibia-banter-state.txt");
        // If the restore fails, _previous keeps its initial -1, so the new shuffle has no message
        // to avoid and the first one may be any message.
        if (!TryRestore())
        {
            ShuffleNewCycle();
        }
    }

    /// <summary>
    /// Returns a value in [0, exclusiveUpperBound) built from four random bytes. The shuffle only
    /// calls it with bounds of 2 or more, so the modulo never divides by zero.
    /// </summary>
    private int SecureRandom(int exclusiveUpperBound)
    {
        // Four bytes are exactly enough for one UInt32, which BitConverter reads from offset 0.
        byte[] bytes = new byte[4];
        _rng.GetBytes(bytes);
        // Example: if the bytes decode to 10 and the bound is 3, then 10 % 3 gives 1. The cast
        // back to int cannot overflow, because the result is always less than a bound that is
        // itself an int.
        return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)exclusiveUpperBound);
    }

    /// <summary>
    /// Builds a new random order for a full cycle and resets the cursor. The caller is expected to
    /// have set _previous to the last message served, so the opening slot can avoid it.
    /// </summary>
    private void ShuffleNewCycle()
    {
        // Starts from the identity order 0,1,2,…,n-1. The shuffle only swaps entries, so each
        // index still appears exactly once afterwards.
        _deck = Enumerable.Range(0, Messages.Length).ToArray();
        // Fisher–Yates from the end: each slot i swaps with a random slot in 0..i, then stays
        // fixed. For n = 3, slot 2 picks from {0,1,2} and slot 1 from {0,1}, and slot 0 keeps
        // whatever is left.
        for (int i = _deck.Length - 1; i > 0; i--)
        {
            // The bound is i + 1 so that slot i may swap with itself. Without that, an element
            // could never stay in its own slot, and the order would be skewed.
            int j = SecureRandom(i + 1);
            int tmp = _deck[i];
            _deck[i] = _deck[j];
            _deck[j] = tmp;
        }
        // Stops a repeat across the cycle boundary. Example: the previous cycle ended on message 7
        // and the new deck starts [7, 3, …]; the swap gives [3, 7, …]. This reads _deck[1], so
        // Messages must hold at least two entries. The swap keeps the deck a full permutation.
        if (_previous >= 0 && _deck[0] == _previous)
        {
            int tmp = _deck[0];
            _deck[0] = _deck[1];
            _deck[1] = tmp;
        }
        // The cursor resets only after the deck is fully built, so Next always reads from a
        // finished permutation.
        _cursor = 0;
    }

    /// <summary>
    /// Loads the saved cycle if the file exists, has the expected four-line layout and passes every
    /// consistency check. The fields are assigned only after all checks pass, so a bad file never
    /// leaves partial state behind. Any exception, such as an IO error, a non-numeric line or an
    /// int overflow, ends in the catch and returns false.
    /// </summary>
    private bool TryRestore()
    {
        try
        {
            // A missing file is the normal first-run case. Returning false makes the constructor
            // shuffle a new cycle.
            if (!File.Exists(_stateFile))
            {
                return false;
            }

            // ReadAllLines does not return an empty entry for the newline after the last line, so
            // a file written by Persist reads back as exactly four lines.
            string[] lines = File.ReadAllLines(_stateFile, Encoding.UTF8);
            if (lines.Length != 4 || lines[0].TrimStart('\uFEFF') != "QuavolioBanterV1")
            {
                return false;
            }

            // int.Parse throws on blank, non-numeric or out-of-range text. That lands in the
            // catch, which counts as a failed restore.
            int cursor = int.Parse(lines[1]);
            int previous = int.Parse(lines[2]);
            // The deck line is comma-separated positions. An empty line splits into one empty
            // string, which makes int.Parse throw, so an empty deck never gets through.
            int[] deck = lines[3].Split(',').Select(int.Parse).ToArray();
            // Accepts only a deck with exactly Messages.Length distinct entries, all in range. It
            // also requires a cursor from 0 to Length, and a previous value from -1 to Length-1
            // that matches the slot just served when the cursor is past 0. Example: with cursor 5,
            // previous must equal deck[4]. Adding or removing messages changes Length, so older
            // files are rejected here.
            if (deck.Length != Messages.Length
                || deck.Distinct().Count() != Messages.Length
                || deck.Any(x => x < 0 || x >= Messages.Length)
                || cursor < 0 || cursor > Messages.Length
                || previous < -1 || previous >= Messages.Length
                || (cursor > 0 && previous != deck[cursor - 1]))
            {
                // A file that fails validation is not deleted. The next Persist call simply
                // overwrites it.
                return false;
            }

            // All three fields are set together, only after validation, so the object never mixes
            // restored and fresh values.
            _deck = deck;
            _cursor = cursor;
            _previous = previous;
            return true;
        }
        catch
        {
            // Every failure, including IO or parse errors, falls back to a fresh shuffle instead
            // of stopping the launcher.
            return false;
        }
    }

    /// <summary>
    /// Saves the cursor, the last-shown index and the deck in the four-line layout that TryRestore
    /// expects. Next calls it inside the lock, so writes happen in the order messages are served,
    /// and each write describes a state that has already been handed out.
    /// </summary>
    private void Persist()
    {
        try
        {
            // CreateDirectory does nothing when the folder exists, so it is safe to call on every
            // save.
            Directory.CreateDirectory(Path.GetDirectoryName(_stateFile));
            // The full content is written to a separate file first. The real state file is
            // replaced only after that write has finished.
            string temp = _stateFile + ".new";
            // The line order here must match the indexes TryRestore reads: the marker, then the
            // cursor, then the previous index, then the deck. The encoding is UTF-8 with no
            // byte-order mark.
            File.WriteAllLines(temp, new[]
            {
                "QuavolioBanterV1",
                _cursor.ToString(),
                _previous.ToString(),
                string.Join(",", _deck.Select(x => x.ToString()).ToArray())
            }, new UTF8Encoding(false));
            // Overwrites the real file with the complete temporary copy. If the write above
            // failed, this step is never reached and the old state stays in place.
            File.Copy(temp, _stateFile, true);
            // Deletes the temporary copy after a successful copy. If the delete fails, the catch
            // swallows it, and the next save simply overwrites the leftover file.
            File.Delete(temp);
        }
        catch
        {
            // Repeating a message after a filesystem failure is preferable to a disabled
            // launcher or updater.
        }
    }

    /// <summary>
    /// Returns the next message of the current cycle and records it, reshuffling first when the
    /// cycle is used up. A failed save is ignored, so a message is always returned once the deck is
    /// available.
    /// </summary>
    public string Next()
    {
        int index;
        // Reading the slot, moving the cursor, updating _previous and saving all happen under one
        // lock. Without it, two callers could get the same slot, or save states out of order.
        lock (_gate)
        {
            // The check runs before reading, so a restored cursor equal to Messages.Length also
            // starts a new cycle instead of reading past the end. At this point _previous already
            // holds the last message of the old cycle, which the new shuffle avoids.
            if (_cursor >= Messages.Length)
            {
                ShuffleNewCycle();
            }
            // The post-increment serves the current slot and advances to the next. After the last
            // slot the cursor equals Messages.Length, which triggers a reshuffle on the following
            // call.
            index = _deck[_cursor++];
            // Must be updated before Persist, so the saved previous equals deck[cursor - 1].
            // TryRestore rejects any file where this does not hold.
            _previous = index;
            // Saving on every call means a restart resumes right after the last message shown, at
            // the cost of one small file write per message.
            Persist();
        }
        // Indexing happens outside the lock using the index captured inside it. The Messages array
        // is never modified by the code shown.
        return Messages[index];
    }

    /// <summary>
    /// The saved deck refers to messages by position, so the order and count of this array are part
    /// of the file format. A change in count makes older state files fail validation, while
    /// reordering at the same count would make a restored deck point at different texts.
    /// </summary>
    private static readonly string[] Messages = new[]
    {
        // Rookgaard, rats, first impressions
        "Fui matar um Rat e ele perguntou se eu tinha autorização do condomínio.",
        "Meu primeiro loot foi uma corda. Até hoje não sei se era prêmio ou conselho.",
        "O Rat disse que estava level 8. Eu pedi print.",
        "Entrei em Rookgaard para aprender a jogar. Saí com medo de galinhas.",
        "Meu primeiro boss foi a conexão caindo na escada do temple.",
        "Perguntei onde ficava Thais. O NPC mandou eu seguir o cheiro de potion.",
        "O tutorial disse para confiar em mim. Foi meu primeiro erro.",
        "Um Troll me pediu dicas de PvP. Fingi que estava AFK.",
        "Meu personagem nasceu sem dinheiro, mas já cheio de dívidas no depot.",
        "Fui fazer a primeira hunt e voltei com saudade do protection zone.",
        "Meu primeiro equipamento lendário foi uma backpack com esperança.",
        "O Rat quase me matou. Disse que era treino de resistência.",
        "Descobri o comando hi. Agora digo hi até para as portas.",
        "Achei uma sword no chão. O dono achou meu personagem logo depois.",
        "Rookgaard me ensinou três coisas: correr, fugir e correr de novo.",
        "O NPC perguntou minha vocação. Respondi: sobrevivente.",
        "Eu tinha medo do Dragon. Hoje também tenho, mas com mais level.",
        "Matei um bug e comemorei como se fosse Ferumbras.",
        "Meu primeiro loot raro foi não morrer na saída da cidade.",
        "No começo eu não sabia usar rope. Hoje sei, mas continuo caindo.",

        // Knights
        "O Knight pediu um abraço. O monstro pediu armadura nova.",
        "Meu EK não foge da hunt: ele recua para buscar mais potion.",
        "O Knight bate tão forte que o teclado pediu férias.",
        "Utito tempo ativado. Meu senso de autopreservação foi desativado.",
        "O EK perguntou se havia perigo. O healer respondeu: quanto tempo você tem?",
        "Knight sem potion é só uma estátua com responsabilidades.",
        "Meu EK está tankando o boss e a ansiedade do time.",
        "O shield do Knight já pediu adicional de insalubridade.",
        "Bati tanto no Dragon que ele começou a cobrar aluguel da cave.",
        "O Knight não perde a calma. Ele perde a stamina.",
        "Se o EK disser que está tranquilo, prepare a bless.",
        "O boss olhou para o Knight e pediu reforço para a própria guild.",
        "Meu escudo aguentou tudo, menos a atualização de preços.",
        "O Knight adora linha de frente. Só não gosta da fila de potion.",
        "Utito tempo é o botão oficial de transformar coragem em contas.",
        "O EK disse que só ia puxar dois monstros. Voltou com o bairro inteiro.",
        "Meu Knight saiu para treinar skill e voltou com uma proposta de emprego.",
        "O monstro bateu no EK e pediu desculpa ao escudo.",
        "O Knight queria paz. Escolheu a profissão errada.",
        "Tankar é fácil. Difícil é explicar o prejuízo das potions.",

        // Paladins
        "O Paladin acertou de longe. O loot resolveu cair mais longe ainda.",
        "Meu RP tem pontaria perfeita, exceto quando o mouse escorrega.",
        "O Paladin disse: deixa comigo. O boss respondeu: prefiro não.",
        "As flechas do RP já têm milhas acumuladas de viagem.",
        "O Paladin pediu distância. O monstro levou para o lado pessoal.",
        "Meu RP corre tanto que o minimapa pediu descanso.",
        "O boss tentou me alcançar. Meu Paladin já estava em outro CEP.",
        "A munição é infinita, mas minha coragem precisa recarregar.",
        "Meu Paladin nunca perde o alvo, só a noção do horário.",
        "O RP disse que era só um hit. O monstro discordou com argumentos.",
        "O Paladin soltou a flecha e o lag pediu para participar.",
        "Minha distância favorita do boss é: muito obrigado, até logo.",
        "O RP mirou na cabeça. O loot caiu no orgulho.",
        "O Paladin pratica cardio enquanto o EK pratica paciência.",
        "O boss perguntou onde eu estava. Minha flecha respondeu.",
        "O RP pediu espaço. O mapa inteiro pareceu pouco.",
        "Meu Paladin não foge: faz reposicionamento estratégico.",
        "A flecha saiu tão rápido que o monstro pediu replay.",
        "O RP chegou à hunt com arrows e saiu com histórias difíceis de provar.",
        "O Paladin acertou o crit. Meu coração errou a batida.",

        // Druids
        "O Druid salvou o Knight. O Knight perguntou se tinha desconto.",
        "Meu ED cura o time e ainda leva bronca pelo lag.",
        "O Druid pediu mana. O EK trouxe mais monstros.",
        "O healer disse que estava sem mana. O boss ouviu e sorriu.",
        "A frase mais perigosa do EK: ED, cura aí rapidinho.",
        "O Druid tem dois trabalhos: curar e fingir que está tudo sob controle.",
        "Meu ED virou terapeuta de Knight que não compra potion.",
        "O healer pediu calma. O time respondeu puxando mais uma sala.",
        "O Druid lançou heal. A internet lançou suspense.",
        "O ED já tem diploma em medicina de emergência de Tibia.",
        "A mana do Druid desaparece mais rápido que promessa de loot dividido.",
        "O Druid disse: não luro mais. O Knight ouviu: lura mais.",
        "Meu ED faz milagre, mas não conserta falta de noção.",
        "O healer também precisa de carinho. Ou pelo menos de mana.",
        "O boss causou dano. O Druid causou horas extras.",
        "O ED pediu para esperar. O time traduziu como correr.",
        "A cura chegou tão em cima da hora que ganhou medalha de pontualidade.",
        "O Druid não conta monstros: conta pedidos de socorro.",
        "A magia de cura funciona. A magia contra decisões ruins ainda não.",
        "Meu ED entrou para ajudar e saiu precisando de um ED.",

        // Sorcerers
        "O Sorcerer pediu espaço para a magia. O mapa pediu seguro.",
        "Meu MS soltou UE. O computador considerou aposentadoria.",
        "Sorcerer sem mana é um filósofo com robe.",
        "O boss viu o MS e perguntou se tinha extintor.",
        "Meu Sorcerer estudou anos para jogar fogo com elegância.",
        "O MS disse que estava calculando o dano. O Dragon começou a rezar.",
        "A UE foi tão forte que os monstros abriram reclamação coletiva.",
        "O Sorcerer tem uma solução para tudo: mais magia.",
        "O MS fez combo e até o FPS pediu clemência.",
        "Meu Sorcerer não erra feitiço. Às vezes o monstro sai do caminho.",
        "O boss trouxe resistência mágica. O MS trouxe teimosia.",
        "Fui regenerar mana. Quando voltei, o time já tinha histórias.",
        "O MS prometeu não puxar aggro. A promessa durou um feitiço.",
        "A magia saiu perfeita. O posicionamento nem tanto.",
        "Sorcerer é a arte de causar dano e explicar por que morreu.",
        "Meu MS soltou uma UE e acordou os monstros do andar de cima.",
        "O boss perguntou minha especialidade. Respondi: problemas em área.",
        "O Sorcerer pediu mana potion. O vendedor perguntou: quantas caixas?",
        "O MS preparou o combo. O monstro preparou o testamento.",
        "Meu robe é leve, mas minha conta de potion pesa.",
        "Ferumbras está online. Minha coragem está em manutenção.",

        // Bosses and hunting
        "O Ferumbras perguntou quem era o líder. Todo mundo apontou para o outro.",
        "Fui cumprimentar Ferumbras. Ele respondeu com um meteorito.",
        "Ferumbras tentou me vender uma bless. Desconfiei do vendedor.",
        "Quando Ferumbras espirra, três guilds pedem reforço.",
        "O Ferumbras disse que era amigável. O chão discordou.",
        "O boss nasceu. Meu grupo inteiro descobriu compromissos urgentes.",
        "Ferumbras tem tanto poder que o próprio minimapa fica nervoso.",
        "O Ferumbras pediu uma foto. Meu personagem saiu borrado de medo.",
        "Boss raro é igual boleto surpresa: aparece quando você está despreparado.",
        "O Ferumbras falou: só um minutinho. Era tempo suficiente para morrer.",
        "Fui ao Ferumbras com esperança e voltei com experiência de vida.",
        "O boss olhou meu set e pediu para eu voltar com roupa apropriada.",
        "Minha guild jurou enfrentar Ferumbras. Jurou baixinho.",
        "Ferumbras não perde o loot. Ele só muda o dono temporariamente.",
        "Quando o boss dá critical, até o Discord fica em silêncio.",
        "O Ferumbras anunciou promoção: duas mortes pelo preço de uma.",
        "Minha estratégia contra Ferumbras é mantê-lo fora da minha tela.",
        "O boss pediu uma team. O chat respondeu com desculpas.",
        "Enfrentei Ferumbras nos meus sonhos. Mesmo lá pedi bless.",
        "O Dragon disse que era churrasco. Eu era o ingrediente.",
        "Meu primeiro Dragon me ensinou a diferença entre coragem e imprudência.",
        "O fogo do Dragon acendeu até as notificações do Windows.",
        "Pedi uma selfie ao Dragon. Ele ligou o modo forno.",
        "Dragon sem loot bom é só um fogão com autoestima.",
        "O Dragon perguntou se eu gostava de calor. Fingi que era verão.",
        "Um Dragon tentou fazer amizade. A conversa esquentou demais.",
        "O Dragon lançou fire wave. Minha potion perdeu a validade.",
        "O Dragon tem tanto fogo que deveria pagar taxa de iluminação.",
        "A cave do Dragon tem ar-condicionado. Só que funciona ao contrário.",
        "O Dragon pediu distância social. Meu Paladin agradeceu.",
        "Achei um Dragon dormindo. O despertador fui eu.",
        "O Dragon me viu no minimapa e acendeu a churrasqueira.",
        "Minha armadura estava brilhando. Era o Dragon pré-aquecendo.",
        "Fui caçar Dragon com pressa. Voltei em forma de cinzas expressas.",
        "O Dragon soltou fogo e meu ping achou uma desculpa para subir.",
        "Dragon não precisa de lanterna: ele já é um problema luminoso.",
        "O Dragon gosta de surpresa. Principalmente de surpreender minha HP.",
        "Entrei na dragon lair como guerreiro e saí como pão de queijo.",
        "O Dragon perguntou meu ponto da carne. Respondi: protection zone.",

        // Drops, hunts, big numbers
        "O loot caiu no chão. Meu amigo descobriu que corre muito rápido.",
        "Meu drop raro é tão raro que preciso imaginar a cor dele.",
        "Abri o corpo do boss. O loot abriu um debate na guild.",
        "Meu inventário tem mais tralha do que a garagem de um Goblin.",
        "O loot veio tão ruim que o Rat ofereceu reembolso.",
        "O boss deixou uma moeda. Deve ter sido gorjeta.",
        "Matei cem criaturas e ganhei uma coleção de desculpas.",
        "Drop raro é igual feriado: chega pouco e acaba rápido.",
        "Minha backpack pediu expansão depois de cinco minutos de hunt.",
        "O monstro dropou esperança. Pena que não dá para vender no Market.",
        "Fui atrás de item lendário e achei um sanduíche suspeito.",
        "O loot foi tão fraco que o depot perguntou se valia guardar.",
        "O item brilhou! Era só a luz do monitor refletindo.",
        "Dividimos o loot igualmente: eu fiquei com a história, ele com o gold.",
        "A sorte de drop resolveu tirar férias sem aviso prévio.",
        "Meu loot analyzer trabalha duro para mostrar números tristes.",
        "A criatura deixou um item raro. Era raro eu querer aquele item.",
        "O boss largou uma bag. Dentro dela havia expectativas não atendidas.",
        "Meu inventário ficou cheio. De itens que ninguém compra.",
        "O loot não veio, mas pelo menos a guild ganhou uma nova piada.",

        // NPCs and quests
        "Falei hi para o NPC. Ele pediu senha de atendimento.",
        "O NPC disse trade. Meu saldo pediu para não continuar.",
        "Disse yes para o NPC errado e comecei uma aventura involuntária.",
        "O NPC ouviu minha história e respondeu: bye.",
        "A melhor habilidade do NPC é ficar parado sem perder stamina.",
        "O NPC perguntou se eu tinha dinheiro. Foi uma pergunta pessoal.",
        "Diga hi, diga trade, diga adeus às economias.",
        "O NPC vendeu tudo, menos a paciência para me explicar a quest.",
        "Perguntei o horário ao NPC. Ele disse que trabalha 24 horas.",
        "O NPC nunca se atrasa. Também nunca sai da mesma posição.",
        "Falei mission. O NPC respondeu com uma lista de problemas.",
        "O NPC ofereceu desconto. Era no tamanho da minha backpack.",
        "Meu diálogo com NPC tem três etapas: hi, confusão e bye.",
        "O NPC disse yes antes de eu terminar a pergunta.",
        "O NPC viu minhas moedas e chamou de investimento de risco.",
        "Disse trade e o NPC começou a sorrir. Mau sinal.",
        "O NPC explicou a missão por dez minutos. Entendi só o bye.",
        "O NPC pediu 100 gold. Meu personagem pediu crédito.",
        "Procurei o NPC por uma hora. Ele estava do meu lado no mapa.",
        "O NPC falou que era fácil. Nunca confie nessa frase.",
        "A quest dizia simples. O mapa tinha outros planos.",
        "Fui abrir uma porta e ganhei uma biografia de storages.",
        "A alavanca parecia inocente. O teleport riu primeiro.",
        "Completei a quest! Faltava só descobrir qual era a recompensa.",
        "A missão era matar três monstros. O servidor entendeu três mil.",
        "O livro da quest tinha cem páginas. Eu li o título e fui assim mesmo.",
        "A porta pediu chave. Minha backpack tinha tudo menos a chave.",
        "O teleport prometeu aventura. A aventura era voltar andando.",
        "Fui resolver um puzzle. O puzzle resolveu me humilhar.",
        "A quest começou com hi e terminou com vinte abas abertas.",
        "A alavanca fez clique. Minha confiança fez logout.",
        "O NPC disse que o caminho era curto. Ele não contou os monstros.",
        "Eu fui buscar um artefato. Voltei com um trauma e dois mapas.",
        "A porta abriu! Atrás dela havia mais portas.",
        "Peguei a quest às 22h. O relógio respondeu: boa sorte.",
        "O mistério foi resolvido. Só não descobri para que servia.",
        "A recompensa da quest foi aprender a usar o Wiki.",
        "O teleport sumiu. Agora a missão é encontrar a saída.",
        "O mapa dizia leste. Meu personagem escolheu pânico.",
        "A quest era solo. O medo trouxe companhia.",

        // Guilds
        "Minha guild marcou hunt às oito. Às nove ainda discutia quem leva rope.",
        "O líder da guild disse: sem pânico. Foi a senha para o pânico.",
        "Nossa guild tem união. Principalmente na hora de cobrar loot.",
        "A guild planejou o boss por uma semana. O boss não recebeu o convite.",
        "No Discord todo mundo é valente. Na cave o microfone fica mudo.",
        "O recrutamento pede experiência. Eu tenho experiência em morrer.",
        "A guild decidiu fazer rush. Metade correu para o templo.",
        "Minha guild está crescendo: agora temos mais desculpas por minuto.",
        "O tesoureiro da guild sumiu. A backpack dele ficou suspeitamente cheia.",
        "A guild prometeu organização. Começamos perdendo o líder no minimapa.",
        "Nossa estratégia é simples: seguir quem parece saber o caminho.",
        "O comandante gritou avança! A internet respondeu com lag.",
        "A medalha da guild brilha mais que meu histórico de vitórias.",
        "A guild se reuniu para caçar. Virou reunião de condomínio.",
        "O boss só aparece quando o grupo resolve ir jantar.",
        "Nossa guild tem tanque, healer e um especialista em puxar problema.",
        "O líder perguntou: todos prontos? O time respondeu depois de morrer.",
        "A missão da guild estava fácil até alguém dizer: achei uma alavanca.",
        "Toda guild tem um amigo que some exatamente na hora do boss.",
        "Nossa guerra de guild acabou em empate: todo mundo pediu bless.",

        // PvP and Markets
        "Entrei no PvP confiante. Saí pesquisando preço de bless.",
        "O PK perguntou se eu estava sozinho. Meu lag respondeu primeiro.",
        "Minha estratégia de PvP é parecer AFK até o perigo passar.",
        "O inimigo disse noob. Respondi com um silencioso exori.",
        "Tentei fugir do PK. O minimapa ficou pequeno.",
        "PvP não é sobre vencer. Às vezes é sobre lembrar onde fica o temple.",
        "Meu rival usou combo. Eu usei esperança.",
        "A skull apareceu e meu coração pediu logout.",
        "O PK me deu chase. Eu dei aula de geografia pela cidade.",
        "Em PvP, minha maior arma é uma conexão estável. Às vezes.",
        "O inimigo perguntou meu level. Eu perguntei se precisava mesmo.",
        "Entrei na war. Meu inventário virou farmácia.",
        "Meu rival acertou o combo. Eu acertei a tecla errada.",
        "O melhor amigo no PvP é o protection zone.",
        "O PK prometeu ser gentil. Ele parecia negociar com Dragon.",
        "A guerra começou. O depósito de potions começou a chorar.",
        "Meu PvP é tão tático que até eu me surpreendo com a rota de fuga.",
        "No duelo, o primeiro hit foi do adversário. O susto foi meu.",
        "O inimigo pediu fair fight. Trouxe cinquenta amigos.",
        "Venci um PvP! O replay existe apenas na minha memória.",
        "Entrei no Market rico. Saí com uma backpack vazia e sonhos novos.",
        "O vendedor disse que era barato. O meu saldo começou a rir.",
        "Comprei uma sword épica. Agora só falta o gold para usar potion.",
        "O Market tem ofertas tão boas que só aparecem quando estou sem dinheiro.",
        "Meu investimento em gold rendeu: uma lição de humildade.",
        "Coloquei um item no Market. Ele está lá fazendo amizade com poeira.",
        "O preço caiu depois que eu comprei. Clássico de Tibia.",
        "Achei um item por uma fortuna. Era a fortuna que eu não tinha.",
        "O banqueiro perguntou: deposit all? Respondi: se sobrou alguma coisa.",
        "Meu saldo bancário é tão baixo que o NPC fez silêncio.",
        "Comprei uma backpack nova para guardar minhas dívidas antigas.",
        "O Market valorizou tudo, menos meu talento para negociar.",
        "O item subiu de preço. Meu gold decidiu ficar parado.",
        "Fui vender loot e acabei fazendo amizade com o NPC.",
        "A economia de Tibia é simples: ganho pouco e quero tudo.",
        "O banqueiro sugeriu poupar. O Ferumbras sugeriu gastar com bless.",
        "Um jogador anunciou promoção. Era para eu promover a oferta dele.",
        "Minhas moedas fazem tanto barulho porque estão todas sozinhas.",
        "Vendi uma armor. Senti falta dela cinco minutos depois.",
        "O Market fechou o negócio. Meu bolso abriu uma reclamação.",

        // Potions, stamina, invasions, gems
        "Minha mana potion acabou na melhor parte da história.",
        "Levei mil potions. Meu EK perguntou pelas outras mil.",
        "A health potion funciona melhor antes do susto.",
        "O healer disse que ia economizar mana. O boss achou engraçado.",
        "Minha backpack tem mais frascos que uma farmácia de Thais.",
        "O NPC de potions já me chama pelo primeiro nome.",
        "Fui comprar mana potion e voltei precisando de empréstimo.",
        "A potion entrou no cooldown. O monstro não respeitou.",
        "Meu Knight usa potion como quem bebe água no deserto.",
        "Se potion desse XP, eu já seria o top level.",
        "Levei potion extra. O boss levou dano extra.",
        "A mana sobe devagar. A preocupação sobe instantaneamente.",
        "Minhas potions são tão rápidas que o teclado pede refill.",
        "O monstro perguntou meu sabor favorito. Respondi: supreme health.",
        "Potions não resolvem tudo. Mas ajudam a adiar a conversa.",
        "Acabou mana. Meu Sorcerer virou comentarista da hunt.",
        "A health potion salvou minha vida e acabou com meu gold.",
        "Fui economizar potion. Economizei também minha próxima hunt.",
        "Meu estoque de potion tem mais movimento que o templo de Thais.",
        "A potion fez o possível. A decisão de puxar o boss fez o impossível.",
        "Minha stamina acabou antes da motivação. Isso já é preocupante.",
        "O personagem precisa descansar. O jogador também, mas não admite.",
        "A barra de stamina disse chega. Eu disse só mais um boss.",
        "Minha stamina está baixa. A vontade de loot continua alta.",
        "Fui recuperar stamina. O sofá me derrotou.",
        "Meu relógio de hunt tem um botão secreto chamado só mais cinco minutos.",
        "O XP estava bom. A stamina decidiu tirar intervalo.",
        "Stamina é o lembrete educado de que existe mundo fora da cave.",
        "Meu personagem descansou. Eu fiquei conferindo o Market.",
        "Dormi cedo para recuperar stamina. Sonhei com respawn.",
        "A hunt estava rendendo tanto que o tempo passou correndo.",
        "Tive que sair da cave. Os monstros comemoraram meu descanso.",
        "A stamina voltou. A organização da backpack não.",
        "Meu relógio diz madrugada. Meu personagem diz próxima hunt.",
        "O bônus de XP é ótimo. Pena que não vem com café.",
        "A stamina perguntou se eu tinha compromissos. Fingi que não ouvi.",
        "O personagem descansou no depot. Meu cérebro continuou lurando.",
        "A barra verde sorriu. Eu já estava com a rota planejada.",
        "Quem inventou só mais uma hunt nunca conheceu respawn rápido.",
        "Minha stamina tem limite. Minha curiosidade sobre loot, não.",
        "A invasão começou. O Rat da cidade pediu transferência.",
        "A raid chegou a Thais. Até as estátuas começaram a correr.",
        "O alerta de invasão tocou. Meu inventário entrou em modo pânico.",
        "Os monstros invadiram a cidade. O NPC continuou dizendo hi.",
        "A invasão trouxe tantos bichos que o minimapa parecia confete.",
        "A raid foi anunciada. Meu amigo respondeu: estou lavando a backpack.",
        "Uma invasão em Carlin? Minha coragem já pegou barco para outra cidade.",
        "O comandante da invasão pediu ordem. Os monstros fizeram fila errada.",
        "A cidade precisava de heróis. A guild estava escolhendo outfit.",
        "Os monstros chegaram antes do reforço. Muito pontuais, infelizmente.",
        "Na invasão, o Rat correu para pedir proteção ao Dragon.",
        "A raid prometeu glória. Minha potion ouviu gastos.",
        "O boss da invasão apareceu. O grupo fingiu que não tinha visto.",
        "Os guardas da cidade perguntaram se alguém sabia usar exori.",
        "A invasão acabou. O depot quer uma folga para organizar o loot.",
        "O sino tocou em Thais. O Paladin já estava calculando a distância.",
        "A invasão foi tão grande que até o templo pediu senha de entrada.",
        "Os monstros estavam organizados. Nosso grupo, nem tanto.",
        "A raid invadiu o mapa. Meu FPS se escondeu em protection zone.",
        "Salvei a cidade da invasão. O NPC me recompensou com bye.",
        "Fundi três gemas iguais. Minha sorte ficou olhando de longe.",
        "A gema brilhou. O item perguntou se era presente de aniversário.",
        "Meu socket ficou vazio. Meu bolso também, mas por outros motivos.",
        "Coloquei Attack Gem. O monstro pediu uma Defense Gem.",
        "A Defense Gem protege meu peito e a esperança de sobreviver.",
        "A Critical Gem disse que hoje era meu dia. O boss pediu provas.",
        "O equipamento ganhou socket. Meu inventário ganhou mais decisões.",
        "Fusão de gemas é matemática com efeitos especiais.",
        "Achei uma gema T1. Agora só faltam várias gerações de paciência.",
        "A Speed Gem fez meu personagem correr. O loot continuou parado.",
        "Minha Mana Leech Gem trabalha mais que minha mana potion.",
        "A Life Leech Gem pediu reconhecimento pelo serviço prestado.",
        "A gema entrou no item. Meu orgulho saiu do normal.",
        "O Blacksmith viu minhas gemas e perguntou pelo orçamento.",
        "Juntei três gemas. O menu de fusão ficou mais feliz que eu.",
        "Minha coleção de gemas tem mais espaço vazio que meu banco.",
        "A gema é pequena. A ambição de chegar no Tier 10 é gigantesca.",
        "O item ficou brilhando tanto que atraiu até a atenção do Rat.",
        "A pedra tinha poder. Eu tinha esperança de sobrar gold.",
        "Meu set ficou socketado. Agora só falta socketar minha paciência.",

        // Equipment and houses
        "O VIP aumentou meu XP. Minha responsabilidade continuou igual.",
        "Quavolio Set completo! Minha confiança pediu um bônus também.",
        "A Quavolio Backpack parece infinita até encontrar um looter profissional.",
        "O Quavolio Helmet brilha. Minha memória de levar rope não.",
        "Meu Quavolio Ring é elegante. Meu comportamento na cave nem sempre.",
        "A Quavolio Armor está impecável. O Knight já quer testar no boss.",
        "As Quavolio Boots são rápidas. Minhas desculpas para sair da hunt, mais.",
        "A Quavolio Doll observou a hunt. Parecia estar julgando minhas decisões.",
        "O bônus VIP é ótimo. Só não concede imunidade à distração.",
        "Meu set está dourado. Meu saldo bancário permanece transparente.",
        "O Quavolio Shield protege o personagem. Quem protege meu teclado?",
        "O set ficou lindo. O Dragon agora quer saber quem é o estilista.",
        "A Quavolio Backpack ganhou 32 espaços. Minha lista de loot ganhou 33.",
        "O Ring do Quavolio combina com a armor. Finalmente moda e perigo juntos.",
        "Meu Quavolio Set entrou na cave. Os Rats pediram sessão de fotos.",
        "O bônus de skill trabalha duro. Minha pontaria ainda quer férias.",
        "A Quavolio Boots ficou pronta. A rota de fuga também.",
        "Se equipamento desse bom senso, meu Quavolio Set seria invencível.",
        "O Doll do Quavolio é tão bonito que o depot cobrou exposição.",
        "Todo mundo quer o Quavolio Set. O Rat pediu só o capacete emprestado.",
        "Comprei uma house. Agora não tenho gold para comprar móveis.",
        "A porta da house abriu. Meu amigo já perguntou se podia morar.",
        "Minha house está decorada. O depot continua um desastre.",
        "O tapete ficou perfeito. Pena que eu nunca encontro a chave.",
        "Fui organizar o quarto e achei item de três atualizações atrás.",
        "A house virou museu de loot que eu juro que vou usar.",
        "O sofá é confortável. Mas meu personagem prefere ficar AFK em pé.",
        "Pus um troféu na parede. O Rat pediu autógrafo.",
        "Minha house tem vista para a rua e para a próxima raid.",
        "Organizei as backpacks por cor. Agora não acho nenhuma delas.",
        "A decoração custou mais que meu último upgrade de armor.",
        "O vizinho da house faz tanta hunt que só vejo a sombra dele.",
        "Tentei ser minimalista. O loot estragou o plano.",
        "Minha casa tem uma sword na parede. O Rat se sente ameaçado.",
        "Comprei uma cama para recuperar a stamina e esqueci de dormir.",
        "A house ficou linda. O aluguel não achou graça.",
        "Ganhei um troféu raro. O espaço na estante ficou mais raro ainda.",
        "Meu depot pediu socorro. Respondi com mais uma backpack.",
        "A mochila mais organizada é aquela que ainda não foi para hunt.",
        "Meu personagem construiu um lar. Agora falta aprender a voltar para ele.",

        // Launcher / updater
        "O launcher está tão animado que pediu uma mana potion.",
        "Essa atualização tem menos drama que minha última hunt. Eu espero.",
        "Enquanto atualiza, um Rat confere se todas as espadas estão no lugar.",
        "O Dragon jurou não soprar fogo nos arquivos desta vez.",
        "O Tibia está quase pronto. A coragem para o próximo boss é por sua conta.",
        "A barra de progresso tem mais disciplina que minha guild na war.",
        "O Goblin da manutenção aceitou pagamento em gold imaginário.",
        "Atualizar o Quavolio é fácil. Difícil é escolher a próxima hunt.",
        "O servidor preparou novidades. O Ferumbras preparou desculpas.",
        "Nosso Knight está segurando a barra de progresso com as duas mãos.",
        "O Paladin já chegou ao fim do download. Está esperando os outros.",
        "O Druid lançou heal no Wi-Fi. Agora é torcer.",
        "O Sorcerer tentou acelerar o patch com UE. Pedimos para parar.",
        "Nenhuma potion foi desperdiçada na produção desta frase.",
        "A atualização está sendo fiscalizada por um Rat extremamente exigente.",
        "O Blacksmith está polindo os pixels. Ele cobra por brilho.",
        "O NPC disse hi para o download. O download respondeu loading.",
        "O minimapa está procurando uma rota mais rápida para os arquivos.",
        "Seu loot não foi mexido. O Goblin apenas olhou com interesse.",
        "O Quavolio Returns está se arrumando para mais uma aventura."
    };
}
}
